using System;
using WelvaZa.EnviroCom.Engine.EngineTasks;
using WelvaZa.EnviroCom.Engine.TaskTickets;

namespace WelvaZa.EnviroCom.Engine
{
    /// <summary>
    /// Passed with the engine's OperationErrorDelegate.
    /// </summary>
    public class OperationErrorEventArgs: EventArgs
    {
        /// <summary>
        /// The ticket of the failed task.
        /// </summary>
        public TaskTicketBase Ticket { get; set; }
        public EngineError EngineError { get; set; }
    }
}
