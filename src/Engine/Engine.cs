using System.Collections.Generic;
using System.Threading;
using WelvaZa.EnviroCom.Comm;
using WelvaZa.EnviroCom.Engine.EngineTasks;
using WelvaZa.EnviroCom.Engine.TaskTickets;

namespace WelvaZa.EnviroCom.Engine
{
    /// <summary>
    /// Runs queued task tickets one after another on its own worker thread.
    /// </summary>
    public class Engine
    {
        private EnviroComProtocol _protocol;
        private ICommunication _communication;
        private DataManager _dataManager;

        /// <summary>
        /// Tasks waiting for the worker; guarded by _sync, as are _runningTask and _stopping.
        /// </summary>
        private Queue<EngineTaskBase> _queue = new Queue<EngineTaskBase>();
        private object _sync = new object();
        private EngineTaskBase _runningTask;
        private bool _stopping;
        private Thread _worker;

        internal event OperationStartedDelegate TaskStarted;
        internal event OperationCompletedDelegate TaskCompleted;
        internal event OperationErrorDelegate TaskError;

        /// <summary>
        /// Public c-tor.
        /// </summary>
        public Engine(EnviroComProtocol protocol, ICommunication communication, DataManager dataManager)
        {
            _protocol = protocol;
            _communication = communication;
            _dataManager = dataManager;
        }

        /// <summary>
        /// Opens the communication when it is closed and says whether it is open.
        /// </summary>
        public bool TestConnection()
        {
            if (!_communication.IsOpened)
            {
                _communication.Open();
            }
            return _communication.IsOpened;
        }

        /// <summary>
        /// Starts the worker thread that runs the queued tickets in order.
        /// </summary>
        public void Start()
        {
            lock (_sync)
            {
                _stopping = false;
            }
            _worker = new Thread(Work);
            _worker.IsBackground = true;
            _worker.Name = "EnviroCom engine";
            _worker.Start();
        }

        /// <summary>
        /// Aborts the running ticket and waits for the worker to run the tickets still queued
        /// and end.
        /// </summary>
        public void Stop()
        {
            EngineTaskBase running;
            lock (_sync)
            {
                _stopping = true;
                running = _runningTask;
                Monitor.PulseAll(_sync);
            }

            if (running != null)
            {
                running.TaskTicket.Abort();
            }

            if (_worker != null && _worker != Thread.CurrentThread)
            {
                _worker.Join();
            }
        }

        /// <summary>
        /// Makes the task for the ticket, marks the ticket Pending and queues it.
        /// </summary>
        public void EnqueueTask(TaskTicketBase ticket)
        {
            EngineTaskBase task = EngineTaskBase.CreateConcreteEngineTask(ticket);
            task.Protocol = _protocol;
            task.Communication = _communication;
            task.DataManager = _dataManager;
            task.Completed += new CompletedDelegate(task_Completed);
            task.Error += new ErrorDelegate(task_Error);

            ((IClientNotification)ticket).ChangeState(TaskState.Pending);

            lock (_sync)
            {
                _queue.Enqueue(task);
                Monitor.PulseAll(_sync);
            }
        }

        private void Work()
        {
            while (true)
            {
                EngineTaskBase task;
                lock (_sync)
                {
                    while (!_stopping && _queue.Count == 0)
                    {
                        Monitor.Wait(_sync);
                    }
                    // Stopping ends the worker only once the queue is empty.
                    if (_queue.Count == 0)
                    {
                        _runningTask = null;
                        return;
                    }
                    task = _queue.Dequeue();
                    _runningTask = task;
                }

                ((IClientNotification)task.TaskTicket).ChangeState(TaskState.Running);
                if (TaskStarted != null)
                {
                    TaskStarted(this, new OperationStartedEventArgs() { Ticket = task.TaskTicket });
                }

                task.Execute();

                lock (_sync)
                {
                    _runningTask = null;
                }
            }
        }

        private void task_Completed(object sender, CompletedEventArgs e)
        {
            if (TaskCompleted != null)
            {
                TaskCompleted(this, new OperationCompletedEventArgs() { Ticket = ((EngineTaskBase)sender).TaskTicket });
            }
        }

        private void task_Error(object sender, ErrorEventArgs e)
        {
            if (TaskError != null)
            {
                TaskError(this, new OperationErrorEventArgs() { Ticket = ((EngineTaskBase)sender).TaskTicket, EngineError = e.EngineError });
            }
        }
    }
}
