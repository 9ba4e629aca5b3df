using System;
using WelvaZa.EnviroCom.Engine.TaskTickets;

namespace WelvaZa.EnviroCom.Engine
{
    /// <summary>
    /// Passed with the engine's OperationProgressDelegate.
    /// </summary>
    public class OperationProgressEventArgs: EventArgs
    {
        /// <summary>
        /// The ticket of the task.
        /// </summary>
        public TaskTicketBase Ticket { get; set; }
    }
}
