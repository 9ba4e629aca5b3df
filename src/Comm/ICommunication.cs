#region Using directives

using System;
using System.Linq;

#endregion

namespace WelvaZa.EnviroCom.Comm
{
    public interface ICommunication
    {
        /// <summary>
        /// Send a buffer.
        /// </summary>
        /// <param name="buff">Data buffer to send.</param>
        void Write(byte[] buff);

        /// <summary>
        /// Reads a number of bytes from the stream.
        /// </summary>
        int Read(out byte[] buff);
        /// <summary>
        /// The count return value is the number of bytes read; bufferSize bounds how many are
        /// requested.
        /// </summary>
        int Read(out byte[] receiveBuffer, int bufferSize);

        /// <summary>
        /// Returns whether the link opened; check IsOpened before Write or Read.
        /// </summary>
        bool Open();
        void Close();

        bool IsOpened { get; }
    }

    /// <summary>
    /// Reports progress as current out of max with a status message.
    /// </summary>
    public delegate void ProtocolProgressDelegate(long currentProgress, long maxProgress, String message);

}
