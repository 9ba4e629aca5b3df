using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using WelvaZa.EnviroCom.Common;
using Xunit;

namespace WelvaZa.EnviroCom.Tests
{
    /// <summary>
    /// The admin area: the stored admin password and the super user, the test and alarm e-mails,
    /// the configuration file's recovery, and the log and terminal.
    /// </summary>
    public class AdminTests
    {
        /// <summary>
        /// Points the SMTP settings at the port as the SETTINGS page does, through the ViewModel.
        /// The login is the sender, so it must be an address.
        /// </summary>
        private static void PointSmtpAt(ViewModel viewModel, int port)
        {
            viewModel.SMTPHost = "127.0.0.1";
            viewModel.SMTPPort = port.ToString();
            viewModel.SMTPLogin = "incubator@lab.test";
            viewModel.SMTPPassword = "secret";
            viewModel.AlarmMessageTo = " operator@lab.test; ;chief@lab.test ";
        }

        [Fact]
        public void StoredAdminPasswordAndSuperUserPassLoginChecks()
        {
            using (new TestFolder())
            {
                var viewModel = new ViewModel();
                viewModel.AdminLogin = "admin";
                viewModel.AdminPassword = PasswordHasher.EncodePassword("n3w-Pass");

                // Login reads what was saved in envirocom.config.
                ConfigurationModel saved = ConfigurationManager.LoadConfiguration();
                Assert.Equal("admin", saved.AdminLogin);
                Assert.True(PasswordHasher.ValidatePassword("n3w-Pass", saved.AdminPassword));
                Assert.False(PasswordHasher.ValidatePassword("n3w-pass", saved.AdminPassword));
                Assert.False(PasswordHasher.ValidatePassword("", saved.AdminPassword));
                Assert.False(PasswordHasher.ValidatePassword("", PasswordHasher.EncodePassword("")));

                Assert.True(PasswordHasher.ValidateSuperUser(SuperUser.Login, SuperUser.Password));
                Assert.False(PasswordHasher.ValidateSuperUser(SuperUser.Login, "n3w-Pass"));
            }
        }

        [Fact]
        public void TestEmailIsDeliveredOrReturnsTheError()
        {
            using (new TestFolder())
            using (var smtp = new SmtpListener())
            {
                var viewModel = new ViewModel();
                PointSmtpAt(viewModel, smtp.Port);

                Exception error = EmailManager.TestEmail("<p>Test</p>", "Admin-test-mail", new[] { "operator@lab.test", "chief@lab.test" });

                Assert.Null(error);
                string message = smtp.WaitForMessage("Admin-test-mail", 5);
                Assert.NotNull(message);
                Assert.Contains("incubator@lab.test", message);
                Assert.Contains("chief@lab.test", message);

                // A port where nothing listens gives the error back instead of throwing.
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                int port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                viewModel.SMTPPort = port.ToString();

                Assert.NotNull(EmailManager.TestEmail("<p>Test</p>", "Admin-test-mail", new[] { "operator@lab.test" }));
            }
        }

        [Fact]
        public void TemperatureLeavingTheBandRaisesAlarmAndSendsAlarmEmail()
        {
            using (new TestFolder())
            using (var smtp = new SmtpListener())
            {
                var viewModel = new ViewModel();
                PointSmtpAt(viewModel, smtp.Port);
                viewModel.AlarmMessageSubject = "Admin-alarm-mail";
                try
                {
                    viewModel.EngineWorking = true;
                    // The set point from the device's status frame and the band from the
                    // dashboard's settings arm the monitor, as they do while the engine runs.
                    viewModel.MeasureAdjTemp = 30m;
                    viewModel.CurrentSettings.AlarmCustomLevel = 0.5m;
                    viewModel.CurrentSettings.AlarmCustomLevelEnable = true;

                    viewModel.MeasureTemp = 29.0m;
                    viewModel.MeasureTemp = 30.2m;
                    Assert.False(viewModel.TempAlarmVisibility);
                    viewModel.MeasureTemp = 30.6m;

                    Assert.True(viewModel.TempAlarmVisibility);
                    Assert.True(viewModel.TempAlarmActive);
                    // The queue sends one message per 5 s tick.
                    string message = smtp.WaitForMessage("Admin-alarm-mail", 20);
                    Assert.NotNull(message);
                    Assert.Contains("operator@lab.test", message);
                }
                finally
                {
                    viewModel.EngineWorking = false;
                }
            }
        }

        [Fact]
        public void CorruptConfigurationIsMovedAsideAndDefaultsAreUsed()
        {
            using (var folder = new TestFolder())
            {
                string path = ConfigurationManager.ConfigurationFilePath;
                string good = File.ReadAllText(path);
                string corrupt = good.Substring(0, good.Length / 2);
                File.WriteAllText(path, corrupt);

                ConfigurationModel configuration = ConfigurationManager.LoadConfiguration();

                Assert.Equal("COM1", configuration.SerialPortName);
                Assert.True(configuration.StartWithHomeScreen);
                Assert.Same(configuration, ConfigurationManager.Configuration);
                string[] moved = Directory.GetFiles(Path.GetDirectoryName(path), ConfigurationManager.ConfigurationFileName + ".*.bak");
                Assert.Single(moved);
                Assert.Equal(corrupt, File.ReadAllText(moved[0]));
                Assert.Equal("COM1", ConfigurationManager.LoadConfiguration().SerialPortName);

                // An empty file, as an interrupted write leaves it, gives the defaults too.
                File.WriteAllText(path, " ");
                Assert.Equal("COM1", ConfigurationManager.LoadConfiguration().SerialPortName);
            }
        }

        [Fact]
        public void LoggerWritesLogFileAndTerminalDropsOldestLines()
        {
            using (new TestFolder())
            {
                var viewModel = new ViewModel();
                Logger.ClearTerminalMessages();
                int count = Logger.TerminalLineLimit + 20;
                for (int i = 0; i < count; i++)
                {
                    Logger.Log(Logger.LogLevel.Information, string.Format("admin-line-{0:000}\r\n", i));
                }

                string[] logLines = File.ReadAllLines(ConfigurationManager.LogFilePath)
                    .Where(l => l.Contains("admin-line-")).ToArray();
                Assert.Equal(count, logLines.Length);
                Assert.Matches(@"^\d\d:\d\d:\d\d Information - admin-line-000$", logLines[0]);

                int shown = Regex.Matches(viewModel.TerminalData, "admin-line-").Count;
                Assert.InRange(shown, Logger.TerminalLineLimit, Logger.TerminalLineLimit + 1);
                Assert.DoesNotContain("admin-line-000", viewModel.TerminalData);
                Assert.EndsWith(string.Format("admin-line-{0:000}", count - 1), viewModel.TerminalData.TrimEnd());

                Logger.ClearTerminalMessages();
                Assert.Equal("", viewModel.TerminalData);
            }
        }
    }
}
