namespace WelvaZa.EnviroCom.Engine.TaskTickets
{
    /// <summary>
    /// Represent a ticket for Read message from device.
    /// </summary>
    public class ReadMessageTicket : TaskTicketBase
    {
        /// <summary>
        /// Crrent protocol message.
        /// </summary>
        public string Message
        {
            // Null stays null instead of becoming an empty string.
            get { return _resultData == null ? null : _resultData.ToString(); }
            internal set { _resultData = value; }
        }

        /// <summary>
        /// Constructor;
        /// </summary>
        public ReadMessageTicket()
        {
            // Repeats the base defaults, so a read ticket keeps the port open unless the caller
            // changes the options.
            base.TicketOptions = TicketOptions.DisableHostProgress | TicketOptions.DontCloseOnSuccess | TicketOptions.DontCloseOnError;
        }
    }
}
