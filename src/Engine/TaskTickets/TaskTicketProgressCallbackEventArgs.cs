using System;

namespace WelvaZa.EnviroCom.Engine.TaskTickets
{
    /// <summary>
    /// Ticket-side copy of task progress; read-only, and filled only through the constructors.
    /// </summary>
    public class TaskTicketProgressCallbackEventArgs : EventArgs
    {
        private Int64 _current;
        private Int64 _max;
        private string _message;

        #region public properties

        /// <summary>
        /// Gets the current percent for current task.
        /// </summary>
        public Int64 Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Gets the max value for current task.
        /// </summary>
        public Int64 Max
        {
            get { return _max; }
        }

        /// <summary>
        /// message for progress bar.
        /// </summary>
        public string Message
        {
            get { return _message; }
        }

        #endregion

        #region c-tor

        /// <summary>
        /// Public c-tor
        /// </summary>
        public TaskTicketProgressCallbackEventArgs()
        {
            
        }

        /// <summary>
        /// Message stays null with this constructor.
        /// </summary>
        public TaskTicketProgressCallbackEventArgs(Int64 current, Int64 max)
        {
            _current = current;
            _max = max;
        }

        public TaskTicketProgressCallbackEventArgs(Int64 current, Int64 max, string message)
        {
            _current = current;
            _max = max;
            _message = message;
        }

        #endregion
    }
}
