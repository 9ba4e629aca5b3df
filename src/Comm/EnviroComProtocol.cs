using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WelvaZa.EnviroCom.Common;

namespace WelvaZa.EnviroCom.Comm
{
    /// <summary>
    /// Line protocol of the incubator: ASCII lines ending in ProtocolConfig.LineEnding. One
    /// engine sends and another reads at the same time, so the read path keeps its own state
    /// (buffer and cancellation) and the write path keeps none.
    /// </summary>
    public class EnviroComProtocol
    {
        /// <summary>
        /// Commands understood by the device; the name is sent as is.
        /// </summary>
        public enum Commands
        {
            TOn,
            TOff,
            PeltOn,
            PeltOff,
            On,
            Off,
            Start,
            Stop,
            Temp,
            Speed,
            Time,
            MMode,
            TMode,
            Alarm,
            CalRD,
            CalWR,
        }

        /// <summary>
        /// Pause between polls when the communication returned nothing.
        /// </summary>
        private const int READ_POLL_DELAY = 10;

        private ProtocolConfig _config;
        private ICommunication _communication;

        /// <summary>
        /// Received text not yet returned as a line; used only by ReadMessage.
        /// </summary>
        private StringBuilder _readBuffer = new StringBuilder();

        /// <summary>
        /// Cancels the pending ReadMessage; each read makes its own.
        /// </summary>
        private volatile CancellationTokenSource _readCancel;

        /// <summary>
        /// Raised as a message goes out.
        /// </summary>
        public event ProtocolProgressDelegate ProgressCallback;

        /// <summary>
        /// Gets or sets the communication the messages go through.
        /// </summary>
        public ICommunication Communication
        {
            get { return _communication; }
            set { _communication = value; }
        }

        /// <summary>
        /// Public c-tor.
        /// </summary>
        public EnviroComProtocol(ProtocolConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// Writes the message and the line ending as ASCII.
        /// </summary>
        /// <exception cref="EnviroComException">WriteError when the write fails.</exception>
        public void SendMessage(string message)
        {
            byte[] data = Encoding.ASCII.GetBytes(message + _config.LineEnding);
            try
            {
                _communication.Write(data);
            }
            catch (Exception ex)
            {
                throw new EnviroComException(EnviroComErrors.WriteError, ex);
            }

            Logger.Log(Logger.LogLevel.CommunicationOutput, message);

            if (ProgressCallback != null)
            {
                ProgressCallback(1, 1, message);
            }
        }

        /// <summary>
        /// Returns the next whole line from the device without its line ending. Text after the
        /// line stays for the next read.
        /// </summary>
        /// <exception cref="EnviroComException">NoRespond when no whole line came within the read timeout.</exception>
        /// <exception cref="TaskCanceledException">Abort was called during the read.</exception>
        public string ReadMessage()
        {
            ICommunication communication = _communication;
            CancellationTokenSource cancel = new CancellationTokenSource();
            _readCancel = cancel;
            Stopwatch watch = Stopwatch.StartNew();

            while (true)
            {
                if (cancel.IsCancellationRequested)
                {
                    // A cut line is dropped; the next read starts afresh.
                    _readBuffer.Clear();
                    throw new TaskCanceledException();
                }

                string text = _readBuffer.ToString();
                int end = text.IndexOf(_config.LineEnding, StringComparison.Ordinal);
                if (end >= 0)
                {
                    _readBuffer.Remove(0, end + _config.LineEnding.Length);
                    string line = text.Substring(0, end);
                    Logger.Log(Logger.LogLevel.CommunicationInput, line);
                    return line;
                }

                if (watch.ElapsedMilliseconds >= _config.ReadTimeout)
                {
                    throw new EnviroComException(EnviroComErrors.NoRespond);
                }

                byte[] data;
                int count = communication.Read(out data);
                if (count > 0)
                {
                    _readBuffer.Append(Encoding.ASCII.GetString(data, 0, count));
                }
                else
                {
                    Thread.Sleep(READ_POLL_DELAY);
                }
            }
        }

        /// <summary>
        /// Ends a pending ReadMessage with TaskCanceledException.
        /// </summary>
        public void Abort()
        {
            CancellationTokenSource cancel = _readCancel;
            if (cancel != null)
            {
                cancel.Cancel();
            }
        }
    }
}
