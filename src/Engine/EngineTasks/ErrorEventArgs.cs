using System;

namespace WelvaZa.EnviroCom.Engine.EngineTasks
{
    /// <summary>
    /// Error details passed with Error and copied into the ticket's completion arguments.
    /// </summary>
    class ErrorEventArgs : EventArgs
    {

        #region fields

        private Exception _exception;
        private EngineError _engineError;
        /// <summary>
        /// Defaults to 0 when the object initializer leaves it unset, not to -1.
        /// </summary>
        int _dataIndex;

        #endregion

        #region public methods

        /// <summary>
        /// Exception that callback the error. Or null if error is specific for E-SAM engine.
        /// </summary>
        public Exception InternalException
        {
            get { return _exception; }
            set { _exception = value; }
        }

        /// <summary>
        /// The engine error that callback the event error.
        /// </summary>
        public EngineError EngineError
        {
            get { return _engineError; }
            set { _engineError = value; }
        }

        /// <summary>
        /// (-1) if not used
        /// </summary>
        public int DataIndex
        {
            get { return _dataIndex; }
            set { _dataIndex = value; }
        }
        #endregion

        #region public c-tor

        /// <summary>
        /// Public c-tor
        /// </summary>
        public ErrorEventArgs()
        {
            // An error created this way reports NoError until EngineError is set.
            _engineError = EngineError.NoError;
        }

        /// <summary>
        /// Public c-tor
        /// </summary>
        /// <param name="error">Engine error.</param>
        public ErrorEventArgs(EngineError error)
        {
            _engineError = error;
        }

        #endregion
    }
}
