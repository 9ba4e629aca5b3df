/*
 * Defines task ticket lifecycle states, combinable ticket options, public completion and progress
 * callbacks, and an internal contract through which a ticket receives completion and progress
 * reports, state changes and result data, and raises an abort event.
 */
using System;
using WelvaZa.EnviroCom.Comm;

namespace WelvaZa.EnviroCom.Engine.TaskTickets
{
    public enum TaskState
    {
        Created,
        Pending,
        Running,
        Aborted,
        Completed,
        Failed,
    }

    /// <summary>
    /// Each option is a distinct bit, so options combine with bitwise OR; None (0) means no option
    /// is set.
    /// </summary>
    [Flags]
    public enum TicketOptions
    {
        None = 0x00,
        DisableHostProgress = 0x01,
        DontCloseOnSuccess = 0x02,
        DontCloseOnError = 0x04,
    }

    /// <summary>
    /// Defines the method that will be called when task ticket procedure is completed.
    /// </summary>
    public delegate void TaskCompletedDelegate(object sender, TaskTicketCompletedEventArgs e);
    public delegate void TaskProgressCallbackDelegate(object sender, TaskTicketProgressCallbackEventArgs e);

    internal interface IClientNotification
    {
        void OnExecutionCompleted(TaskTicketCompletedEventArgs e);
        void OnProgressCallback(TaskTicketProgressCallbackEventArgs e);
        void ChangeState(TaskState newState);
        Object ResultData { get; set; }
        event AbortingTaskDelegate AbortOperation;
    }

    internal delegate void AbortingTaskDelegate(object sender, EventArgs e);
}
