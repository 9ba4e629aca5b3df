using System;
using WelvaZa.EnviroCom.Engine.TaskTickets;

namespace WelvaZa.EnviroCom.Engine
{
    /// <summary>
    /// Passed with the engine's OperationCompletedDelegate.
    /// </summary>
    public class OperationCompletedEventArgs: EventArgs
    {
        /// <summary>
        /// The ticket of the task.
        /// </summary>
        public TaskTicketBase Ticket { get; set; }
    }
}
