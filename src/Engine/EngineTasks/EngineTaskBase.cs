/*
 * Base for device tasks that open a communication channel, run one protocol call and report the
 * outcome both through the task's own events and through the ticket it was built from. The
 * constructor hooks the ticket's abort notification to the protocol's Abort. The caller must
 * assign Protocol and Communication before Execute, since Open and Execute dereference them.
 * Protocol progress is relayed to Progress and the ticket. Each of OnCompleted, OnError and
 * OnAborted removes that subscription, sets the ticket state, raises the task event and then fires
 * the ticket's completion callback.
 */
using System;
using WelvaZa.EnviroCom.Comm;
using WelvaZa.EnviroCom.Engine.TaskTickets;
using WelvaZa.EnviroCom.Common;

namespace WelvaZa.EnviroCom.Engine.EngineTasks
{
    abstract class EngineTaskBase
    {
        /// <summary>
        /// Таймаут в мсек, на открытие COM-порта.
        /// </summary>
        public const int OPEN_COMM_TIMEOUT = 5000;

        /// <summary>
        /// Данные для протокола
        /// </summary>
        protected EnviroComProtocol _protocol;

        /// <summary>
        /// Средство связи.
        /// </summary>
        protected ICommunication _communication;

        /// <summary>
        /// Ticket that contain current task data.
        /// </summary>
        protected TaskTicketBase _taskTicket;

        /// <summary>
        /// DataManager object.
        /// </summary>
        protected DataManager _dataManager = null;

        #region abstract methods

        public abstract void Execute();
        #endregion

        #region public properties

        /// <summary>
        /// Gets protocol object.
        /// </summary>
        public EnviroComProtocol Protocol
        {
            get { return _protocol; }
            // Each assignment adds a progress subscription to the new protocol, and a previously
            // assigned protocol keeps its own. Assigning the same object twice makes every
            // progress report arrive twice, because the finishing methods remove only one
            // subscription.
            set
            {
                _protocol = value;
                if (_protocol != null)
                {
                    _protocol.ProgressCallback += new ProtocolProgressDelegate(_protocol_ProgressCallback);
                }
            }
        }

        /// <summary>
        /// Gets communication object.
        /// </summary>
        public ICommunication Communication
        {
            get { return _communication; }
            set { _communication = value; }
        }

        /// <summary>
        /// Gets DataManager object.
        /// </summary>
        public DataManager DataManager
        {
            get { return _dataManager; }
            set { _dataManager = value; }
        }

        /// <summary>
        /// Gets the task ticket.
        /// </summary>
        public TaskTicketBase TaskTicket
        {
            get { return _taskTicket; }
        }

        /// <summary>
        /// Reads the flag straight from the ticket, which sets it in Abort before notifying this
        /// task.
        /// </summary>
        public bool IsAborting
        {
            get { return _taskTicket.IsAborting; }
        }
        #endregion

        #region c-tor
        /// <summary>
        /// Public c-tor.
        /// </summary>
        /// <param name="taskTicket">The task that must be executed and include all required information that task need to run.</param>
        public EngineTaskBase(TaskTicketBase taskTicket)
        {
            if (taskTicket == null)
            {
                throw new ArgumentNullException("taskTicket");
            }

            // The abort hook goes through the explicit IClientNotification event, so calling Abort
            // on the ticket reaches _taskTicket_AbortOperation and from there the protocol.
            _taskTicket = taskTicket;
            ((IClientNotification)_taskTicket).AbortOperation += new AbortingTaskDelegate(_taskTicket_AbortOperation);
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Returns true at once when the channel is already open. Otherwise it retries, and if the
        /// channel is still closed it reports CommPortBusy through OnError. That call already marks
        /// the ticket Failed and fires its completion callback, so callers only need to return on
        /// false.
        /// </summary>
        public bool Open()
        {
            if (!_communication.IsOpened)
            {
                // Установка таймаутов для Open на 50 циклов по 100 мсек
                for (int cycle = 50; !_communication.Open() && cycle > 0; cycle--)
                {
                    System.Threading.Thread.Sleep(100);
                }

                if (!_communication.IsOpened)
                {
                    this.OnError(new ErrorEventArgs(EngineError.CommPortBusy));
                }
            }
            return _communication.IsOpened;
        }

        /// <summary>
        /// Переводит ошибку протокола в ошибку Engine.
        /// </summary>
        /// <param name="acdcError">Ошибка протокола.</param>
        /// <returns>Ошибка Engine.</returns>
        protected EngineError TranslateProtocolErrorToEngineError(EnviroComErrors acdcError)
        {
            // Ok and any value not listed fall to the default and become UnknowError, the same
            // result as Other; BadFormat is reported as DevUnknowCommand.
            switch (acdcError)
            {
                case EnviroComErrors.CommPortBusy:
                    return EngineError.CommPortBusy;
                case EnviroComErrors.NoRespond:
                    return EngineError.NoResponse;
                case EnviroComErrors.Other:
                    return EngineError.UnknowError;
                case EnviroComErrors.BadFormat:
                    return EngineError.DevUnknowCommand;
                case EnviroComErrors.WriteError:
                    return EngineError.WriteError;
                default:
                    return EngineError.UnknowError;
            }
        }

        /// <summary>
        /// Close communication if TaskTicket.Options is not configured to DontCloseOnError.
        /// </summary>
        protected void CloseCommunicationOnError()
        {
            // Both close methods skip Close when their flag is set. The base ticket constructor
            // and ReadMessageTicket set both DontCloseOnError and DontCloseOnSuccess, so with
            // default options the channel stays open after a task.
            if ((_taskTicket.TicketOptions & TicketOptions.DontCloseOnError) != TicketOptions.DontCloseOnError)
            {
                _communication.Close();
            }
        }

        /// <summary>
        /// Close communication if TaskTicket.Options is not configured to DontCloseOnSuccess.
        /// </summary>
        protected void CloseCommunicationOnCompleted()
        {
            if ((_taskTicket.TicketOptions & TicketOptions.DontCloseOnSuccess) != TicketOptions.DontCloseOnSuccess)
            {
                _communication.Close();
            }
        }

        private void _protocol_ProgressCallback(long currentProgress, long maxProgress, string message)
        {
            this.OnProgress(currentProgress, maxProgress, message);
        }

        private void _taskTicket_AbortOperation(object sender, EventArgs e)
        {
            // When no protocol has been assigned yet, an abort only leaves the ticket's IsAborting
            // flag set, which Execute checks after the protocol call.
            if (_protocol != null)
            {
                _protocol.Abort();
            }
        }

        #endregion // End region protected methods

        #region Publish event region

        #region Completed event

        public event CompletedDelegate Completed;

        /// <summary>
        /// The order matters. The ticket state is already Completed when Completed handlers run,
        /// and the ticket's completion callback comes last because it clears the ticket's
        /// ExecutionCompleted and ProgressCallback handlers.
        /// </summary>
        protected void OnCompleted(CompletedEventArgs e)
        {
            if (_protocol != null)
            {
                _protocol.ProgressCallback -= new ProtocolProgressDelegate(_protocol_ProgressCallback);
            }

            ((IClientNotification)_taskTicket).ChangeState(TaskState.Completed);

            if (Completed != null)
            {
                Completed(this, e);
            }

            ((IClientNotification)_taskTicket).OnExecutionCompleted(new TaskTicketCompletedEventArgs(TaskState.Completed));
        }

        #endregion

        #region Error event

        public event ErrorDelegate Error;

        /// <summary>
        /// Call the error event.
        /// </summary>
        /// <param name="e"></param>
        protected void OnError(ErrorEventArgs e)
        {
            // Follows the same order as OnCompleted, with state Failed, and logs after the Error
            // handlers. The ticket receives the error, e.DataIndex and the exception; DataIndex is
            // 0 unless set, and the exception is null for protocol errors raised by the derived
            // tasks.
            if (_protocol != null)
            {
                _protocol.ProgressCallback -= new ProtocolProgressDelegate(_protocol_ProgressCallback);
            }

            ((IClientNotification)_taskTicket).ChangeState(TaskState.Failed);

            if (Error != null)
            {
                Error(this, e);
            }

            Logger.Log(Logger.LogLevel.Error, e.EngineError.ToString(), e.InternalException);
            // Act callback
            ((IClientNotification)_taskTicket).OnExecutionCompleted(new TaskTicketCompletedEventArgs(e.EngineError, e.DataIndex, e.InternalException));
        }

        #endregion

        #region Progress event

        public event ProgressDelegate Progress;

        /// <summary>
        /// Raises the task event first, then the ticket's ProgressCallback; nothing is removed
        /// here, so progress can be reported any number of times before the task finishes.
        /// </summary>
        protected void OnProgress(Int64 current, Int64 max, string message)
        {
            if (Progress != null)
            {
                Progress(this, new ProgressEventArgs(current, max, message));
            }

            ((IClientNotification)_taskTicket).OnProgressCallback(new TaskTicketProgressCallbackEventArgs(current, max, message));
        }

        #endregion

        #region Aborted event

        /// <summary>
        /// Call the Completed delegate
        /// </summary>
        /// <param name="e"></param>
        protected void OnAborted(CompletedEventArgs e)
        {
            // An abort reuses the Completed event, so Completed handlers tell abort from success
            // by CompletedEventArgs.IsTaskAborted and by the ticket state, which is Aborted here.
            if (_protocol != null)
            {
                _protocol.ProgressCallback -= new ProtocolProgressDelegate(_protocol_ProgressCallback);
            }

            ((IClientNotification)_taskTicket).ChangeState(TaskState.Aborted);

            if (Completed != null)
            {
                Completed(this, e);
            }

            ((IClientNotification)_taskTicket).OnExecutionCompleted(new TaskTicketCompletedEventArgs(TaskState.Aborted));
        }

        #endregion

        #endregion // end region public events

        #region public static methods

        /// <summary>
        /// Create new task from specified ticket.
        /// </summary>
        /// <param name="taskTicket">The ticket that include all required information that task need to run.</param>
        public static EngineTaskBase CreateConcreteEngineTask(TaskTicketBase taskTicket)
        {
            // Returns null for a null ticket and for any ticket that is neither a
            // ReadMessageTicket nor a SendMessageTicket, so callers must check the result.
            if (taskTicket == null)
            {
                return null;
            }

            if (taskTicket is ReadMessageTicket)
            {
                return new ReadMessageTask(taskTicket as ReadMessageTicket);
            }

            else if (taskTicket is SendMessageTicket)
            {
                return new SendMessageTask(taskTicket as SendMessageTicket);
            }

            return null;
        }

        #endregion
    }
}
