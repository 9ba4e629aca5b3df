using System;

namespace WelvaZa.EnviroCom.Comm
{
    /// <summary>
    /// Thrown by the protocol; the engine tasks catch it and translate Error into an EngineError.
    /// </summary>
    public class EnviroComException : Exception
    {
        private EnviroComErrors _error;

        /// <summary>
        /// Gets the protocol error.
        /// </summary>
        public EnviroComErrors Error
        {
            get { return _error; }
        }

        /// <summary>
        /// Public c-tor.
        /// </summary>
        public EnviroComException(EnviroComErrors error)
            : base(error.ToString())
        {
            _error = error;
        }

        /// <summary>
        /// Public c-tor.
        /// </summary>
        public EnviroComException(EnviroComErrors error, Exception innerException)
            : base(error.ToString(), innerException)
        {
            _error = error;
        }
    }
}
