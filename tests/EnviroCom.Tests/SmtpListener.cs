using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WelvaZa.EnviroCom.Tests
{
    /// <summary>
    /// A minimal SMTP server on 127.0.0.1 and a free port: it accepts any login (PLAIN or LOGIN),
    /// any sender and recipients, and keeps each message's DATA text.
    /// </summary>
    public class SmtpListener : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<string> _messages = new List<string>();

        public int Port { get; private set; }

        public SmtpListener()
        {
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Waits up to timeoutSeconds for a received message containing the text.
        /// </summary>
        public string WaitForMessage(string text, int timeoutSeconds)
        {
            DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);
            do
            {
                lock (_messages)
                {
                    string found = _messages.Find(m => m.Contains(text));
                    if (found != null)
                        return found;
                }
                Thread.Sleep(200);
            } while (DateTime.Now < end);
            return null;
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = _listener.AcceptTcpClient())
                    {
                        try
                        {
                            Serve(client.GetStream());
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Serve(NetworkStream stream)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            writer.WriteLine("220 localhost ready");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string command = line.ToUpperInvariant();
                if (command.StartsWith("EHLO"))
                {
                    writer.WriteLine("250-localhost");
                    writer.WriteLine("250 AUTH PLAIN LOGIN");
                }
                else if (command == "AUTH PLAIN")
                {
                    writer.WriteLine("334 ");
                    reader.ReadLine();
                    writer.WriteLine("235 OK");
                }
                else if (command.StartsWith("AUTH LOGIN"))
                {
                    if (command == "AUTH LOGIN")
                    {
                        writer.WriteLine("334 VXNlcm5hbWU6");
                        reader.ReadLine();
                    }
                    writer.WriteLine("334 UGFzc3dvcmQ6");
                    reader.ReadLine();
                    writer.WriteLine("235 OK");
                }
                else if (command.StartsWith("AUTH"))
                {
                    writer.WriteLine("235 OK");
                }
                else if (command == "DATA")
                {
                    writer.WriteLine("354 End with .");
                    var data = new StringBuilder();
                    while ((line = reader.ReadLine()) != null && line != ".")
                    {
                        data.AppendLine(line);
                    }
                    lock (_messages)
                    {
                        _messages.Add(data.ToString());
                    }
                    writer.WriteLine("250 Queued");
                }
                else if (command == "QUIT")
                {
                    writer.WriteLine("221 Bye");
                    return;
                }
                else
                {
                    writer.WriteLine("250 OK");
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
