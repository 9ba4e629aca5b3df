using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using WelvaZa.EnviroCom.Common;
using Xunit;

namespace WelvaZa.EnviroCom.Tests
{
    public class DashboardTests
    {
        private static SettingsViewModel MakeSettings()
        {
            return new SettingsViewModel()
            {
                Name = "Cells",
                AdjTemp = 37.5m,
                AdjSpeed = 120,
                AdjTimer = 90,
                AdjMixer = true,
                AdjPelt = true,
                MixingModeRotateRock = false,
                MixingModeStirrer = true,
                TimeModeMixerAndTemp = false,
                TimeModeTempOnly = true,
                AlarmLevel2 = false,
                AlarmLevel3 = true,
                AlarmCustomLevelEnable = true,
                AlarmCustomLevel = 0.5m,
                AlarmCustomHint = true,
            };
        }

        private static void AssertSameSettings(SettingsViewModel expected, SettingsViewModel actual)
        {
            Assert.Equal(expected.Name, actual.Name);
            Assert.Equal(expected.AdjTemp, actual.AdjTemp);
            Assert.Equal(expected.AdjSpeed, actual.AdjSpeed);
            Assert.Equal(expected.AdjTimer, actual.AdjTimer);
            Assert.Equal(expected.AdjMixer, actual.AdjMixer);
            Assert.Equal(expected.AdjPelt, actual.AdjPelt);
            Assert.Equal(
                new[] { expected.MixingModeRotateRock, expected.MixingModeStirrer, expected.MixingModeStirrerReserve },
                new[] { actual.MixingModeRotateRock, actual.MixingModeStirrer, actual.MixingModeStirrerReserve });
            Assert.Equal(
                new[] { expected.TimeModeTempOnly, expected.TimeModeMixerOnly, expected.TimeModeMixerAndTemp },
                new[] { actual.TimeModeTempOnly, actual.TimeModeMixerOnly, actual.TimeModeMixerAndTemp });
            Assert.Equal(
                new[] { expected.AlarmLevel1, expected.AlarmLevel2, expected.AlarmLevel3 },
                new[] { actual.AlarmLevel1, actual.AlarmLevel2, actual.AlarmLevel3 });
            Assert.Equal(expected.AlarmCustomLevelEnable, actual.AlarmCustomLevelEnable);
            Assert.Equal(expected.AlarmCustomLevel, actual.AlarmCustomLevel);
        }

        [Fact]
        public void Settings_SurviveConfigurationSaveAndReload_AndClone()
        {
            using (new TestFolder())
            {
                SettingsViewModel settings = MakeSettings();
                ConfigurationModel config = ConfigurationManager.Configuration;
                config.Profiles.Add(new ProfileModel() { Name = "Cells", Profile = settings });
                ConfigurationManager.SaveConfiguration(config);

                ConfigurationModel reloaded = ConfigurationManager.LoadConfiguration();
                ProfileModel profile = Assert.Single(reloaded.Profiles);
                Assert.Equal("Cells", profile.Name);
                AssertSameSettings(settings, profile.Profile);
                // The alarm hint is runtime state and is not stored.
                Assert.False(profile.Profile.AlarmCustomHint);

                int sent = 0;
                settings.SendMessage += (s, e) => sent++;
                SettingsViewModel clone = settings.Clone();
                Assert.NotSame(settings, clone);
                AssertSameSettings(settings, clone);
                Assert.False(clone.AlarmCustomHint);
                // The clone carries no subscribers of the original.
                clone.AdjMixer = false;
                Assert.Equal(0, sent);
                Assert.True(settings.AdjMixer);
            }
        }

        [Fact]
        public void Settings_ModeSettersSendTheirName_AdjustValuesOnlyThroughInvokeSendMessage()
        {
            var settings = new SettingsViewModel();
            var sent = new List<string>();
            settings.SendMessage += (s, e) => { Assert.Same(settings, s); sent.Add(e.PropertyName); };

            settings.AdjMixer = true;
            settings.AdjPelt = true;
            settings.MixingModeStirrer = true;
            settings.MixingModeStirrerReserve = true;
            settings.MixingModeRotateRock = true;
            settings.TimeModeTempOnly = true;
            settings.TimeModeMixerOnly = true;
            settings.TimeModeMixerAndTemp = true;
            settings.AlarmLevel1 = true;
            settings.AlarmLevel2 = true;
            settings.AlarmLevel3 = true;
            settings.AlarmCustomLevelEnable = true;
            settings.AlarmCustomLevel = 1.5m;
            Assert.Equal(new[] { "AdjMixer", "AdjPelt", "MixingModeStirrer", "MixingModeStirrerReserve",
                "MixingModeRotateRock", "TimeModeTempOnly", "TimeModeMixerOnly", "TimeModeMixerAndTemp",
                "AlarmLevel1", "AlarmLevel2", "AlarmLevel3", "AlarmCustomLevelEnable", "AlarmCustomLevel" }, sent);

            sent.Clear();
            var changed = new List<string>();
            settings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            settings.AdjTemp = 40m;
            settings.AdjSpeed = 200;
            settings.AdjTimer = 30;
            settings.Name = "x";
            settings.AlarmCustomHint = true;
            Assert.Empty(sent);
            // The bindings still hear of the new values.
            Assert.Equal(new[] { "AdjTemp", "AdjSpeed", "AdjTimer", "Name", "AlarmCustomHint" }, changed);

            settings.InvokeSendMessage("AdjTemp");
            settings.InvokeSendMessage("AdjSpeed");
            settings.InvokeSendMessage("AdjTime");
            Assert.Equal(new[] { "AdjTemp", "AdjSpeed", "AdjTime" }, sent);
        }

        [Fact]
        public void Settings_RadioClickSendsNewModeOnceInEitherWriteOrder_FalseNeverEmptiesGroup()
        {
            var settings = new SettingsViewModel();
            Func<string> mode = () => string.Concat(settings.MixingModeRotateRock ? 1 : 0,
                settings.MixingModeStirrer ? 1 : 0, settings.MixingModeStirrerReserve ? 1 : 0);
            var sent = new List<string>();
            var changed = new List<string>();
            settings.SendMessage += (s, e) => sent.Add(e.PropertyName + " " + mode());
            settings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // A click writes the new radio's true and the old radio's false, in either order.
            settings.MixingModeStirrer = true;
            settings.MixingModeRotateRock = false;
            Assert.Equal(new[] { "MixingModeRotateRock", "MixingModeStirrer", "MixingModeStirrerReserve" },
                changed.OrderBy(n => n));
            settings.MixingModeStirrer = false;
            settings.MixingModeStirrerReserve = true;
            Assert.Equal(new[] { "MixingModeStirrer 010", "MixingModeStirrerReserve 001" }, sent);

            // Switching steps unchecks the old step's radio while it is still bound to it.
            settings.MixingModeStirrerReserve = false;
            Assert.Equal("001", mode());
            Assert.Equal(2, sent.Count);
        }

        [Fact]
        public void ViewModel_ShowsMeasuredTemperatureInFahrenheitOnceChosen()
        {
            using (new TestFolder())
            {
                var vm = new ViewModel();
                vm.MeasureTemp = 37.0m;
                vm.MeasureAdjTemp = 20.0m;
                Assert.Equal("37.0", vm.TempValueString);

                vm.IsTempUnitF = true;
                Assert.Equal("98.6", vm.TempValueString);
                Assert.Equal("68.0", vm.TempAdjString);
                Assert.Equal("F", vm.TempUnit);
                // The stored value stays in Celsius.
                Assert.Equal(37.0m, vm.MeasureTemp);

                vm.IsTempUnitC = true;
                Assert.Equal("37.0", vm.TempValueString);
                Assert.Equal("C", vm.TempUnit);
            }
        }

        [Fact]
        public void Analytics_KeepsCurrentAverageMinMax_AndSaveWritesTimeTabValueLines()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                using (var folder = new TestFolder())
                {
                    var vm = new ViewModel();
                    // A reading before the start is not a sample.
                    vm.MeasureTemp = 10m;
                    vm.StartAnalytics();
                    Assert.True(vm.IsAnalyticsEnabled);
                    Assert.Equal("", vm.AnalyticsCurrentTemp);

                    vm.MeasureTemp = 36.0m;
                    vm.MeasureTemp = 39.0m;
                    vm.MeasureTemp = 37.5m;
                    // Stopping the engine resets the display, but records no sample.
                    vm.StopEngine();
                    vm.StopAnalytics();
                    // Readings after the stop are not samples either.
                    vm.MeasureTemp = 50m;

                    Assert.Equal(new[] { 36.0m, 39.0m, 37.5m }, vm.AnalyticsData.Select(o => o.Value));
                    Assert.Equal("37.5", vm.AnalyticsCurrentTemp);
                    Assert.Equal("37.5", vm.AnalyticsAverageTemp);
                    Assert.Equal("36.0", vm.AnalyticsMinTemp);
                    Assert.Equal("39.0", vm.AnalyticsMaxTemp);
                    Assert.Matches(@"^\d\d:\d\d:\d\d - \d\d:\d\d:\d\d$", vm.AnalyticsMeasurementTime);

                    string file = Path.Combine(folder.Path, "export.txt");
                    File.WriteAllText(file, "old");
                    Assert.Null(vm.SaveAnalytics(file));
                    string[] lines = File.ReadAllLines(file);
                    Assert.Equal(3, lines.Length);
                    for (int i = 0; i < lines.Length; i++)
                    {
                        Match m = Regex.Match(lines[i], @"^(\d\d:\d\d:\d\d\.\d\d\d)\t(.*)$");
                        Assert.True(m.Success, lines[i]);
                        Assert.Equal(vm.AnalyticsData[i].MeasureTime.ToString("HH:mm:ss.fff"), m.Groups[1].Value);
                        Assert.Equal(new[] { "36.0", "39.0", "37.5" }[i], m.Groups[2].Value);
                    }

                    Assert.NotNull(vm.SaveAnalytics(Path.Combine(folder.Path, "missing", "export.txt")));
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void StartEngine_OnPortThatCannotOpen_LeavesEngineNotWorking()
        {
            using (new TestFolder())
            {
                // The default configuration names COM1, which does not exist here.
                var vm = new ViewModel();
                vm.StartEngine(true);
                Assert.False(vm.EngineWorking);
                Assert.Equal("Connecting...", vm.StatusEngineString);
            }
        }

        /// <summary>
        /// A new port chosen while the engine runs: the stop commands still reach the old port,
        /// which is closed after them.
        /// </summary>
        [Fact]
        public void SerialPortChangedWhileRunning_StopsOnOldPortThenClosesIt()
        {
            using (new TestFolder())
            {
                var vm = new ViewModel();
                var device = new FakeCommunication();
                typeof(ViewModel).GetField("communication", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, device);
                vm.StartEngine(true);
                Assert.True(vm.EngineWorking);

                vm.SerialPortName = "COM7";
                for (int i = 0; i < 100 && vm.EngineWorking; i++)
                    Thread.Sleep(100);

                Assert.False(vm.EngineWorking);
                Assert.EndsWith("TOff\r\nStop\r\nPeltOff\r\nOff\r\n", device.Written);
                Assert.False(device.IsOpened);
            }
        }
    }
}
