namespace WelvaZa.EnviroCom.Comm
{
    /// <summary>
    /// Settings of EnviroComProtocol.
    /// </summary>
    public class ProtocolConfig
    {
        /// <summary>
        /// Ends every line sent and received.
        /// </summary>
        public string LineEnding { get; set; }

        /// <summary>
        /// Time in ms that ReadMessage waits for a whole line. The device sends status frames
        /// continuously, so a silence this long means it does not respond.
        /// </summary>
        public int ReadTimeout { get; set; }

        /// <summary>
        /// Public c-tor: CR LF and 3 s.
        /// </summary>
        public ProtocolConfig()
        {
            LineEnding = "\r\n";
            ReadTimeout = 3000;
        }
    }
}
