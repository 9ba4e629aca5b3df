using System;

namespace WelvaZa.EnviroCom.Engine.EngineTasks
{
    /// <summary>
    /// Progress values pass through unchanged from the protocol; nothing here checks that Current
    /// stays within Max or that Max is above zero.
    /// </summary>
    class ProgressEventArgs : EventArgs
    {

        private Int64 _max;
        private Int64 _current;
        private string _message;

        #region public properties

        /// <summary>
        /// Gets the max value for current task.
        /// </summary>
        public Int64 Max
        {
            get { return _max; }
            set { _max = value; }
        }

        /// <summary>
        /// Gets the current percent for current task.
        /// </summary>
        public Int64 Current
        {
            get { return _current; }
            set { _current = value; }
        }

        /// <summary>
        /// message for progress bar.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        #endregion

        #region c-tor

        /// <summary>
        /// Public c-tor
        /// </summary>
        public ProgressEventArgs()
        {
        }

        /// <summary>
        /// Public c-tor
        /// </summary>
        public ProgressEventArgs(Int64 current, Int64 max)
        {
            _current = current;
            _max = max;
        }

        /// <summary>
        /// Public c-tor
        /// </summary>
        public ProgressEventArgs(Int64 current, Int64 max, string message)
        {
            _current = current;
            _max = max;
            _message = message;
        }

        #endregion
    }
}
