using System;

namespace WelvaZa.EnviroCom.Engine.EngineTasks
{
    /// <summary>
    /// Passed with Completed; true when the task ended through OnAborted.
    /// </summary>
    class CompletedEventArgs : EventArgs
    {

        private bool _isTaskAborted;

        /// <summary>
        /// Goes if task completed because current task was aborted.
        /// </summary>
        public bool IsTaskAborted
        {
            get { return _isTaskAborted; }
        }

        #region c-tor

        /// <summary>
        /// Public c-tor.
        /// </summary>
        public CompletedEventArgs()
        {
        }

        /// <summary>
        /// Public c-tor.
        /// </summary>
        public CompletedEventArgs(bool wasAborted)
        {
            _isTaskAborted = wasAborted;
        }

        #endregion // End region c-tor
    }
}
