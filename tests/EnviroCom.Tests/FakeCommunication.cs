using System;
using System.Collections.Generic;
using System.Text;
using WelvaZa.EnviroCom.Comm;

namespace WelvaZa.EnviroCom.Tests
{
    /// <summary>
    /// Plays the device on the other end of the port: records what is written and hands queued
    /// chunks to Read, one chunk (at most bufferSize bytes) per call. Safe to use from the test
    /// thread and the engines' threads at once.
    /// </summary>
    public class FakeCommunication : ICommunication
    {
        private readonly object _sync = new object();
        private readonly List<byte> _written = new List<byte>();
        private readonly List<byte[]> _incoming = new List<byte[]>();
        private bool _opened;

        /// <summary>
        /// When true, Open fails as for a busy or missing port.
        /// </summary>
        public bool OpenFails { get; set; }

        /// <summary>
        /// Everything written so far, as ASCII.
        /// </summary>
        public string Written
        {
            get { lock (_sync) { return Encoding.ASCII.GetString(_written.ToArray()); } }
        }

        /// <summary>
        /// Queues text that the device sends; each call is handed to Read as one chunk.
        /// </summary>
        public void Enqueue(string text)
        {
            lock (_sync) { _incoming.Add(Encoding.ASCII.GetBytes(text)); }
        }

        public bool IsOpened
        {
            get { lock (_sync) { return _opened; } }
        }

        public bool Open()
        {
            lock (_sync)
            {
                _opened = !OpenFails;
                return _opened;
            }
        }

        public void Close()
        {
            lock (_sync) { _opened = false; }
        }

        public void Write(byte[] buff)
        {
            lock (_sync) { _written.AddRange(buff); }
        }

        public int Read(out byte[] buff)
        {
            return Read(out buff, 1024);
        }

        public int Read(out byte[] receiveBuffer, int bufferSize)
        {
            lock (_sync)
            {
                receiveBuffer = new byte[0];
                if (_incoming.Count == 0)
                {
                    return 0;
                }
                byte[] chunk = _incoming[0];
                int count = Math.Min(chunk.Length, bufferSize);
                receiveBuffer = new byte[count];
                Array.Copy(chunk, receiveBuffer, count);
                if (count == chunk.Length)
                {
                    _incoming.RemoveAt(0);
                }
                else
                {
                    byte[] rest = new byte[chunk.Length - count];
                    Array.Copy(chunk, count, rest, 0, rest.Length);
                    _incoming[0] = rest;
                }
                return receiveBuffer.Length;
            }
        }
    }
}
