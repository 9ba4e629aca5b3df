using System;

namespace WelvaZa.EnviroCom.Engine.TaskTickets
{
    /// <summary>
    /// Represent a base task ticket that contain all necessary data.
    /// </summary>
    public abstract class TaskTicketBase : IClientNotification
    {
        #region fields

        /// <summary>
        /// Represent any extended information for concrete Ticket.
        /// </summary>
        protected object _resultData;

        /// <summary>
        /// Goes if task is aborting
        /// </summary>
        private bool _aborting;

        /// <summary>
        /// Contain the state of current task.
        /// </summary>
        private TaskState _taskState;

        /// <summary>
        /// Contain task options.
        /// </summary>
        private TicketOptions _taskOptions;

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets task options.
        /// </summary>
        public TicketOptions TicketOptions
        {
            get { return _taskOptions; }
            set { _taskOptions = value; }
        }

        /// <summary>
        /// Represent a value that goes if task is aborting
        /// </summary>
        public bool IsAborting
        {
            get { return _aborting; }
        }

        /// <summary>
        /// Gets the result data contained in some tickets after execution complete.
        /// </summary>
        public object ResultData
        {
            get { return _resultData; }
        }

        /// <summary>
        /// Gets the current task state.
        /// </summary>
        public TaskState TaskState
        {
            get { return _taskState; }
        }

        #endregion

        #region External events
        /// <summary>
        /// Task completed delegate.
        /// </summary>
        public event TaskCompletedDelegate ExecutionCompleted;

        /// <summary>
        /// Progress call back event.
        /// </summary>
        public event TaskProgressCallbackDelegate ProgressCallback;

        #region IClientNotification

        /// <summary>
        /// Engine tasks subscribe here through the interface; callers see only Abort.
        /// </summary>
        event AbortingTaskDelegate IClientNotification.AbortOperation
        {
            add { AbortingOperation += value; }
            remove { AbortingOperation -= value; }
        }

        object IClientNotification.ResultData
        {
            get { return _resultData; }
            set { _resultData = value; }
        }

        #endregion
        #endregion

        #region Internal events

        /// <summary>
        /// When this event called by engine, concrete task must abort itself.
        /// </summary>
        private event AbortingTaskDelegate AbortingOperation;

        #endregion

        #region constructor/destructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public TaskTicketBase()
        {
            // Initialize default options.
            _taskOptions = TicketOptions.DisableHostProgress | TicketOptions.DontCloseOnSuccess | TicketOptions.DontCloseOnError;
            // Defaults keep the port open after both success and error, and disable host progress.
            _aborting = false;
            _taskState = TaskState.Created;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Sets the flag first so a task checking IsAborting sees it even when nothing is
        /// subscribed.
        /// </summary>
        public void Abort()
        {
            _aborting = true;

            if (AbortingOperation != null)
            {
                AbortingOperation(this, EventArgs.Empty);
            }
            // Reset delegates
            AbortingOperation = null;
        }

        #endregion

        #region IClientNotification

        void IClientNotification.OnExecutionCompleted(TaskTicketCompletedEventArgs e)
        {
            if (ExecutionCompleted != null)
            {
                ExecutionCompleted(this, e);
            }

            // Subscribers are cleared after the first completion, so a second completion call
            // reaches no one; a reused ticket needs its handlers added again.
            ProgressCallback = null;
            ExecutionCompleted = null;
        }


        void IClientNotification.OnProgressCallback(TaskTicketProgressCallbackEventArgs e)
        {
            if (ProgressCallback != null)
            {
                ProgressCallback(this, e);
            }
        }

        void IClientNotification.ChangeState(TaskState newState)
        {
            _taskState = newState;
        }

        #endregion
    }
}
