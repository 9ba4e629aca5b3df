/*
 * Queues alarm and calibration emails and sends them one at a time in the background over SMTP,
 * using the shared configuration. The queue methods add to a locked static list only when host,
 * login and password are all set. A five-second timer, started by the static constructor, hands
 * one dequeue-and-send to the thread pool per tick and skips ticks while a send is pending.
 * SendEmail builds an HTML message with the configured login as sender and returns any exception
 * instead of throwing, which TestEmail passes straight to its caller. Dispose stops the shared
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Net;
using WelvaZa.EnviroCom.Common;
using System.Timers;
using System.Threading;

namespace WelvaZa.EnviroCom.Common {
    public class EmailManager : IDisposable {

        /// <summary>
        /// First in, first out: queueing appends and the callback takes index 0, always under a
        /// lock on this list.
        /// </summary>
        private static List<EmailMessage> _messages = new List<EmailMessage>();
        private static System.Timers.Timer _timer;
        /// <summary>
        /// Set when a tick queues a send and cleared in that send's finally, so ticks in between
        /// return without queuing another.
        /// </summary>
        private static bool _sendInProgress;

        public static bool IsEmailAvailable {
            get {
                ConfigurationModel model = ConfigurationManager.Configuration;
                return !string.IsNullOrWhiteSpace(model.SMTPHost) && !string.IsNullOrWhiteSpace(model.SMTPLogin) && !string.IsNullOrWhiteSpace(model.SMTPPassword);
            }
        }

        /// <summary>
        /// The addresses in AlarmMessageTo, which separates them with ';'; trimmed, without empty
        /// entries.
        /// </summary>
        public static string[] AlarmRecipients {
            get {
                // Example: "first; ;second " gives two entries, first and second; a null setting
                // gives an empty array.
                return (ConfigurationManager.Configuration.AlarmMessageTo ?? "").Split(';').Select(o => o.Trim()).Where(o => o.Length > 0).ToArray();
            }
        }

        /// <summary>
        /// Runs once, before the first use of any static member, so the timer starts as soon as
        /// anything touches this class.
        /// </summary>
        static EmailManager() {
            _timer = new System.Timers.Timer();
            _timer.Elapsed += _timer_Tick;
            _timer.Interval = 5000;
            _timer.Enabled = true;
        }

        /// <summary>
        /// Each tick takes at most one message, so a backlog drains one per tick: five queued
        /// messages need at least 25 seconds.
        /// </summary>
        private static void _timer_Tick(object source, ElapsedEventArgs e) {
            if (_sendInProgress) {
                return;
            }
            _sendInProgress = true;
            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPoolCallback), null);
        }

        private static void ThreadPoolCallback(Object threadContext) {
            try {
                _sendInProgress = true;
                EmailMessage message = null;
                // Only the dequeue is locked; the send below runs outside the lock so new messages
                // can be queued during a send of up to 30 seconds.
                lock (_messages) {
                    if (_messages.Count > 0) {
                        message = _messages[0];
                        _messages.RemoveAt(0);
                    }
                }
                // A taken message is not put back; SendEmail logs and returns its own failures, so
                // this information line is written after either outcome.
                if (message != null) {
                    EmailManager.SendEmail(message.Message, message.Subject, message.EmailTo, null, null, 30000);
                    Logger.Log(Logger.LogLevel.Information, "Send email message", null);
                }
            } catch (Exception ex) {
                Logger.Log(Logger.LogLevel.Error, "EmailManager.SendEmail error, " + ex.Message, ex);
            } finally {
                _sendInProgress = false;
            }
        }

        /// <summary>
        /// With incomplete SMTP settings the alarm is dropped, not held for later; subject, body
        /// and recipients are read now, at queue time.
        /// </summary>
        public static void SendAlarmEmail() {
            ConfigurationModel configuration = ConfigurationManager.Configuration;
            if (!EmailManager.IsEmailAvailable) {
                return;
            }
            EmailMessage message = new EmailMessage() {
                Subject = configuration.AlarmMessageSubject,
                Message = configuration.AlarmMessage,
                EmailTo = AlarmRecipients
            };
            lock (_messages) {
                _messages.Add(message);
            }
            Logger.Log(Logger.LogLevel.Information, "Queue new alarm email message", null);
        }

        /// <summary>
        /// The content goes out as the HTML body; like alarms, it is dropped when SMTP settings are
        /// incomplete.
        /// </summary>
        public static void SendCalibrationEmail(string content) {
            ConfigurationModel configuration = ConfigurationManager.Configuration;
            if (!EmailManager.IsEmailAvailable) {
                return;
            }
            EmailMessage message = new EmailMessage() {
                Subject = configuration.CalibrationMessageSubject,
                Message = content,
                EmailTo = AlarmRecipients
            };
            lock (_messages) {
                _messages.Add(message);
            }
            Logger.Log(Logger.LogLevel.Information, "Queue new calibration email message", null);
        }

        /// <summary>
        /// Sends at once on the caller's thread, bypassing the queue; a null result means the send
        /// succeeded.
        /// </summary>
        public static Exception TestEmail(string messageToSend, string subject, string[] emailTo) {
            return EmailManager.SendEmail(messageToSend, subject, emailTo, null, null, 30000);
        }

        protected static Exception SendEmail(string messageToSend, string subject, string[] emailTo, LinkedResource[] resources, string[] attachements, int timeout = 30000) {
            Exception exception = null;
            MailMessage message = null;
            SmtpClient client = null;
            try {
                // Thrown inside the try so it is logged and returned like every other failure.
                if (messageToSend == null) {
                    throw new ArgumentNullException("messageToSend");
                }
                ConfigurationModel configuration = ConfigurationManager.Configuration;
                // The sender address is the SMTP login, with an empty display name.
                MailAddress fromAddress = new MailAddress(configuration.SMTPLogin, "");
                message = new MailMessage();

                // A malformed recipient makes MailAddress throw, which fails the whole send; a
                // null array fails here too and is returned.
                foreach (string mailTo in emailTo) {
                    MailAddress toAddress = new MailAddress(mailTo);
                    message.To.Add(toAddress);
                }
                message.From = fromAddress;
                message.Subject = subject;
                message.IsBodyHtml = true;
                message.Body = messageToSend;
                // Body and alternate view carry the same HTML; linked resources attach to the view
                // so the HTML can refer to them by content id.
                AlternateView alternateView = AlternateView.CreateAlternateViewFromString(messageToSend, null, "text/html");
                message.AlternateViews.Add(alternateView);
                if (resources != null) {
                    foreach (LinkedResource resource in resources) {
                        alternateView.LinkedResources.Add(resource);
                    }
                }
                // Each entry is a file path, opened by Attachment and released when the message is
                // disposed.
                if (attachements != null) {
                    foreach (string attachement in attachements) {
                        Attachment data = new Attachment(attachement);
                        message.Attachments.Add(data);
                    }
                }
                client = new SmtpClient(configuration.SMTPHost, configuration.SMTPPort);
                client.Timeout = timeout;
                NetworkCredential credential = new NetworkCredential(configuration.SMTPLogin, configuration.SMTPPassword);
                client.EnableSsl = configuration.SMTPSSL;
                client.UseDefaultCredentials = false;
                client.Credentials = credential;
                // Blocks for up to the timeout. A thread abort is caught below without logging;
                // the runtime rethrows it at the end of that catch, after the finally has run.
                client.Send(message);
            } catch (ThreadAbortException) {

            } catch (Exception ex) {
                Logger.Log(Logger.LogLevel.Error, "EmailManager.SendEmail error, " + ex.Message, ex);
                exception = ex;
            } finally {
                // Releases the SMTP connection and any attachment files, whether sent or not.
                if (message != null) {
                    message.Dispose();
                }
                if (client != null) {
                    client.Dispose();
                }
            }
            return exception;
        }

        /// <summary>
        /// The timer is static, so this stops sending for every instance; queued messages then stay
        /// in the list.
        /// </summary>
        public void Dispose() {
            try {
                if (_timer != null) {
                    _timer.Stop();
                }
            } catch (Exception) { }
        }
    }
}
