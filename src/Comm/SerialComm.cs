#region Using directives

using System;
using System.IO.Ports;

#endregion

namespace WelvaZa.EnviroCom.Comm
{
    /// <summary>
    /// ICommunication over a serial port. Read and Write may run at the same time from two
    /// threads; Open and Close are serialized.
    /// </summary>
    public class SerialComm : ICommunication
    {
        /// <summary>
        /// Buffer size used by Read(out byte[]).
        /// </summary>
        private const int DEFAULT_BUFFER_SIZE = 1024;

        private SerialPort _port;
        private object _openLock = new object();

        /// <summary>
        /// Lists the serial ports of this machine.
        /// </summary>
        public static string[] PortNames
        {
            get { return SerialPort.GetPortNames(); }
        }

        /// <summary>
        /// Public c-tor; the port is not opened here.
        /// </summary>
        /// <param name="portName">Port name, e.g. COM1.</param>
        /// <param name="baudRate">Baud rate.</param>
        /// <param name="timeout">Read and write timeout in ms.</param>
        public SerialComm(string portName, int baudRate, int timeout)
        {
            _port = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
            _port.ReadTimeout = timeout;
            _port.WriteTimeout = timeout;
        }

        public bool IsOpened
        {
            get { return _port.IsOpen; }
        }

        /// <summary>
        /// A busy, missing or wrongly named port gives false.
        /// </summary>
        public bool Open()
        {
            lock (_openLock)
            {
                try
                {
                    if (!_port.IsOpen)
                    {
                        _port.Open();
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                return _port.IsOpen;
            }
        }

        public void Close()
        {
            lock (_openLock)
            {
                if (_port.IsOpen)
                {
                    _port.Close();
                }
            }
        }

        public void Write(byte[] buff)
        {
            _port.Write(buff, 0, buff.Length);
        }

        public int Read(out byte[] buff)
        {
            return Read(out buff, DEFAULT_BUFFER_SIZE);
        }

        /// <summary>
        /// Waits up to the read timeout for data; gives 0 and an empty buffer when none came.
        /// </summary>
        public int Read(out byte[] receiveBuffer, int bufferSize)
        {
            byte[] buffer = new byte[bufferSize];
            int count;
            try
            {
                count = _port.Read(buffer, 0, bufferSize);
            }
            catch (TimeoutException)
            {
                count = 0;
            }
            Array.Resize(ref buffer, count);
            receiveBuffer = buffer;
            return count;
        }
    }
}
