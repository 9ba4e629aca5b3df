/*
 * Read-only result passed to a ticket's ExecutionCompleted handlers: the final state, plus, for
 * failures, the engine error, an optional int index and an optional exception.
 */
using System;
using WelvaZa.EnviroCom.Engine.EngineTasks;

namespace WelvaZa.EnviroCom.Engine.TaskTickets
{
    public class TaskTicketCompletedEventArgs: EventArgs
    {
        private TaskState _resultState;

        private Exception _exception;

        /// <summary>
        /// Exception.
        /// </summary>
        public Exception InternalException
        {
            get { return _exception; }
        }
        
        /// <summary>
        /// Engine error.
        /// </summary>
        private EngineError _engineError;

        public EngineError EngineError
        {
            get { return _engineError; }
        }

        /// <summary>
        /// Additional data if returned.
        /// </summary>
        object _additionalData;

        public object AdditionalData
        {
            get { return _additionalData; }
        }

        public TaskState TicketResultState
        {
            get { return _resultState; }
        }

        /// <summary>
        /// Used for Completed and Aborted outcomes; EngineError stays at its default value, and the
        /// exception and additional data stay null.
        /// </summary>
        public TaskTicketCompletedEventArgs(TaskState resultState)
        {
            _resultState = resultState;
        }

        /// <summary>
        /// Every error constructor fixes the state to Failed whatever the error value.
        /// </summary>
        public TaskTicketCompletedEventArgs(EngineError error)
        {
            _resultState = TaskState.Failed;
            _engineError = error;
        }

        public TaskTicketCompletedEventArgs(EngineError error, int dataIndex)
        {
            _resultState = TaskState.Failed;
            _engineError = error;
            // The index is boxed, so handlers read AdditionalData as an object and must unbox it
            // as int; EngineTaskBase.OnError always passes one.
            _additionalData = dataIndex;
        }

        public TaskTicketCompletedEventArgs(EngineError error, int dataIndex, Exception ex)
        {
            _resultState = TaskState.Failed;
            _engineError = error;
            _additionalData = dataIndex;
            _exception = ex;
        }
    }
}
