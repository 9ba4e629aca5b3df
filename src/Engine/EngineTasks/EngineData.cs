/*
 * Lists engine error codes with explicit numeric values and declares internal delegates for
 * completed, progress and error notifications.
 */
using WelvaZa.EnviroCom.Comm;
using WelvaZa.EnviroCom.Engine.TaskTickets;

namespace WelvaZa.EnviroCom.Engine.EngineTasks
{
    public enum EngineError
    {
        /// <summary>
        /// Zero is the default value of an unset error field.
        /// </summary>
        NoError = 0,
        UnknowError = 1,
        CommPortBusy = 2,
        NoResponse = 3,
        WriteError = 4,
        DevUnknowCommand = 5,
    }

    internal delegate void CompletedDelegate(object sender, CompletedEventArgs e);
    internal delegate void ProgressDelegate(object sender, ProgressEventArgs e);
    internal delegate void ErrorDelegate(object sender, ErrorEventArgs e);
}
