/*
 * Defines engine connection states, a two-level overflow indicator, and internal delegate
 * signatures for operation started, progress, completed and error events, each taking a sender and
 * its own event-args type.
 */
using WelvaZa.EnviroCom.Engine.EngineTasks;
using WelvaZa.EnviroCom.Engine.TaskTickets;
using WelvaZa.EnviroCom.Comm;
using WelvaZa.EnviroCom.Reports;

namespace WelvaZa.EnviroCom.Engine
{
    public enum StatusEngineEnum
    {
        /// <summary>
        /// Disconnected is value 0, so it is the default state.
        /// </summary>
        Disconnected,
        Connecting,
        Connected,
        ConnectionError,
    }

    public enum OverflowLevel
    {
        Low,
        High
    }

    internal delegate void OperationStartedDelegate(object sender, OperationStartedEventArgs e);
    internal delegate void OperationProgressDelegate(object sender, OperationProgressEventArgs e);
    internal delegate void OperationCompletedDelegate(object sender, OperationCompletedEventArgs e);
    internal delegate void OperationErrorDelegate(object sender, OperationErrorEventArgs e);

}
