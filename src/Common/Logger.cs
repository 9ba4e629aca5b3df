using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace WelvaZa.EnviroCom.Common
{
    public class Logger
    {
        public const int TerminalLineLimit = 100;

        private static IViewModel _viewModel;
        private static List<string> _terminalLines = new List<string>();
        private static object fileLock = new object();

        public static string LogTimeFormat { get; set; }

        public static string LogFilePath
        {
            get { return ConfigurationManager.LogFilePath; }
        }

        static Logger()
        {
            LogTimeFormat = "HH:mm:ss";
        }

        private Logger()
        {
        }

        public static void RegisterViewModel(IViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        private static string RemoveEndLineBreak(string message)
        {
            message = message.TrimEnd();
            if (message.EndsWith("\n") || message.EndsWith("\r"))
            {
                message = message.Substring(0, message.Length - 1);
                message = RemoveEndLineBreak(message);
            }
            return message;
        }

        public static void Log(LogLevel level, string message, Exception ex = null)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                message = message.Trim();
                message = RemoveEndLineBreak(message);
            }

            var lines = new List<string>();
            string time = DateTime.Now.ToString(LogTimeFormat);

            switch (level)
            {
                case LogLevel.CommunicationInput:
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        lines.Add(string.Format("{0} Communication In - {1}", time, message));
                    }
                    break;
                case LogLevel.CommunicationOutput:
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        lines.Add(string.Format("{0} Communication Out - {1}", time, message));
                    }
                    break;
                case LogLevel.Debug:
                    lines.Add(string.Format("{0} Debug - {1}", time, message));
                    break;
                case LogLevel.Error:
                    lines.Add(string.Format("{0} Error - {1}", time, message));
                    if (ex != null)
                    {
                        lines.Add(string.Format("\n{0}\n", ex.StackTrace));
                    }
                    break;
                case LogLevel.Information:
                    lines.Add(string.Format("{0} Information - {1}", time, message));
                    break;
            }

            lock (fileLock)
            {
                File.AppendAllLines(ConfigurationManager.LogFilePath, lines, Encoding.UTF8);
                AddTerminalMessage(lines);
            }
        }

        public static void AddTerminalMessage(List<string> messages)
        {
            if (messages == null || messages.Count == 0)
            {
                return;
            }

            foreach (string message in messages)
            {
                AddTerminalMessage(message);
            }
        }

        public static void AddTerminalMessage(string message)
        {
            if (_viewModel == null)
            {
                return;
            }

            if (_terminalLines.Count > TerminalLineLimit)
            {
                _terminalLines.RemoveAt(0);
            }
            _terminalLines.Add(message);

            var builder = new StringBuilder();
            foreach (string line in _terminalLines)
            {
                builder.AppendLine(line);
            }
            _viewModel.TerminalData = builder.ToString();
        }

        public static void ClearTerminalMessages()
        {
            if (_viewModel == null)
            {
                return;
            }

            lock (fileLock)
            {
                _terminalLines.Clear();
                _viewModel.TerminalData = "";
            }
        }

        public enum LogLevel
        {
            CommunicationInput = 0,
            CommunicationOutput = 1,
            Information = 2,
            Error = 3,
            Debug = 4,
        }
    }
}
