using WelvaZa.EnviroCom.Comm;

namespace WelvaZa.EnviroCom.Engine.TaskTickets
{
    /// <summary>
    /// Represent a ticket for Send message to device.
    /// </summary>
    public class SendMessageTicket : TaskTicketBase
    {
        private string _message;

        /// <summary>
        /// The line to send: the command's name, then a space and the data when there is data.
        /// </summary>
        public string Message
        {
            get { return _message; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="command">Command to send.</param>
        /// <param name="data">Command data, or null for none.</param>
        public SendMessageTicket(EnviroComProtocol.Commands command, string data)
        {
            _message = data == null ? command.ToString() : command.ToString() + " " + data;
        }
    }
}
