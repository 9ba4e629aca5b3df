/*
 * Connects a window to a serial device with temperature, mixer and timer controls. Configuration
 * properties are read from ConfigurationManager and saved back to it. Changes to the current
 * settings, calibration stages and program runs become protocol commands, queued as tickets on a
 * send engine. StartEngine builds that send engine and a read engine on the same port, and a chain
 * of ReadMessageTicket polls passes each reply to DecodeStatusFrame, which sets the measured
 * temperatures, timer and speed. Each temperature reading flows through MeasureTemp into the
 * display string, the analytics statistics and the TempMonitorPC alarm monitor. Commands can only
 * be queued once StartEngine has created the send engine, and StopEngine, while the engine works,
 * queues shutdown commands and tears both engines down three seconds later.
 */
using WelvaZa.EnviroCom.Common;
using WelvaZa.EnviroCom.Comm;
using WelvaZa.EnviroCom.Engine;
using WelvaZa.EnviroCom.Engine.TaskTickets;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WelvaZa.EnviroCom
{
    /// <summary>
    /// Every bindable value is announced through InvokePropertyChanged. Computed properties such as
    /// StatusEngineString, MeasureTimerString and StatusProgramVisibility are announced by the
    /// setters of the values they read, not by setters of their own.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged, IViewModel
    {
        public const int TEMPERATURE_STABILIZATION_TIMEOUT = 300;

        private DataManager dataManager;
        /// <summary>
        /// Carries every command ticket queued through EnqueTaskTicket. StartEngine builds a fresh
        /// one on each start, and it stays null until the first start.
        /// </summary>
        private Engine.Engine sendEngine;
        /// <summary>
        /// Runs only the ReadMessageTicket polling chain, sharing the protocol, port and data
        /// manager with sendEngine.
        /// </summary>
        private Engine.Engine readEngine;
        private ProtocolConfig protocolConfig;
        private EnviroComProtocol protocol;
        /// <summary>
        /// Serial port used by both engines. SetCOMPort replaces it, and StopEngine closes the
        /// instance that was current when the stop began.
        /// </summary>
        private ICommunication communication;
        /// <summary>
        /// True from the moment StopEngine commits to a shutdown until its delayed teardown ends.
        /// While it is set, readTicket_ExecutionCompleted stops renewing the read poll.
        /// </summary>
        private bool engineBeginStop;

        private string _terminalData;
        private bool _pleaseWaitVisible;
        private CalibrationManager _calibrationManager;
        private SettingsViewModel _currentSettings;
        private string _statusInfo;
        private string _statusProgram;
        private string _statusProfile;
        private bool _tempAlarmVisibility;
        private bool _tempAlarmActive;
        private StatusEngineEnum _statusEngine;
        /// <summary>
        /// Last reading in degrees Celsius; choosing Fahrenheit changes only the display strings.
        /// </summary>
        private decimal _measureTemp;
        private decimal _measureAdjTemp;
        private int _measureSpeed;
        private int _measureTimer;
        private string _tempValueString = "0.0";
        private string _tempAdjString = "0.0";
        private string _tempUnit = "C";
        private bool _isUnitC = true;
        private bool _isUnitF;
        private DateTime _analyticsStartTime = DateTime.MinValue;
        private DateTime _analyticsStopTime = DateTime.MinValue;
        private bool _isAnalyticsEnabled;
        /// <summary>
        /// These four hold sentinels while no sample exists: MinValue for current, average and
        /// maximum, and MaxValue for minimum. The first real sample therefore beats both bounds,
        /// and the string getters can tell "no data" apart from a reading.
        /// </summary>
        private decimal _analyticsCurrentTemp = decimal.MinValue;
        private decimal _analyticsAverageTemp = decimal.MinValue;
        private decimal _analyticsMinTemp = decimal.MaxValue;
        private decimal _analyticsMaxTemp = decimal.MinValue;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set true in StartEngine only after TestConnection succeeds, and set false by the delayed
        /// part of StopEngine. Several getters below combine their own flags with it.
        /// </summary>
        public bool EngineWorking { get; set; }

        public EnviroComProtocol Protocol
        {
            get { return protocol; }
        }

        public string TerminalData
        {
            get { return _terminalData; }
            set
            {
                if (_terminalData == value)
                    return;

                _terminalData = value;
                InvokePropertyChanged("TerminalData");
            }
        }

        /// <summary>
        /// Unlike TerminalData, this raises PropertyChanged on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        public bool PleaseWaitVisible
        {
            get { return _pleaseWaitVisible; }
            set
            {
                _pleaseWaitVisible = value;
                InvokePropertyChanged("PleaseWaitVisible");
            }
        }

        #region Calibration

        /// <summary>
        /// Reads _calibrationManager without a null test, so it relies on the constructor having
        /// assigned CalibrationWizard. _calibrationManager_OnBeginCalibration and DecodeStatusFrame
        /// raise its change notice.
        /// </summary>
        public string CalibrationStatusMessage
        {
            get
            {
                if (_calibrationManager.InitialCalibrationData != null)
                    return "Ready";

                return "Waiting for initial calibration coefficients from device...";
            }
        }

        /// <summary>
        /// Next is offered only once the device has sent initial coefficients and an operator name
        /// with visible characters is entered; a name of "   " keeps it disabled.
        /// </summary>
        public bool IsCalibrationNextEnabled
        {
            get
            {
                return _calibrationManager.InitialCalibrationData != null && !String.IsNullOrWhiteSpace(CalibrationOperatorName);
            }
        }

        /// <summary>
        /// Without a manager or model, the getter yields an empty string and the setter drops the
        /// value. The setter still raises both notices, so bound controls reread the empty name.
        /// </summary>
        public string CalibrationOperatorName
        {
            get
            {
                if (_calibrationManager == null || _calibrationManager.CalibrationModel == null)
                    return "";

                return _calibrationManager.CalibrationModel.OperatorName;
            }
            set
            {
                if (_calibrationManager != null && _calibrationManager.CalibrationModel != null)
                    _calibrationManager.CalibrationModel.OperatorName = value;

                InvokePropertyChanged("CalibrationOperatorName");
                InvokePropertyChanged("IsCalibrationNextEnabled");
            }
        }

        public CalibrationManager CalibrationWizard
        {
            get { return _calibrationManager; }
            // Handlers are removed from the previous manager first, so only the current one can
            // drive engine commands. Reassigning the same instance removes and re-adds them,
            // leaving one subscription each. The value must not be null, as the += lines
            // dereference it.
            set
            {
                if (_calibrationManager != null)
                {
                    _calibrationManager.OnCalibrationEngineRequest -= _calibrationManager_OnCalibrationEngineRequest;
                    _calibrationManager.OnBeginCalibration -= _calibrationManager_OnBeginCalibration;
                    _calibrationManager.OnEndCalibration -= _calibrationManager_OnEndCalibration;
                }

                _calibrationManager = value;

                _calibrationManager.OnCalibrationEngineRequest += _calibrationManager_OnCalibrationEngineRequest;
                _calibrationManager.OnBeginCalibration += _calibrationManager_OnBeginCalibration;
                _calibrationManager.OnEndCalibration += _calibrationManager_OnEndCalibration;
            }
        }

        /// <summary>
        /// Clearing the operator name disables Next until a name is entered. The engine starts
        /// without TOn, and CalRD asks for the coefficients. Their 17-part reply, handled in
        /// DecodeStatusFrame, switches the status to Ready.
        /// </summary>
        private void _calibrationManager_OnBeginCalibration(object sender, EventArgs e)
        {
            CalibrationOperatorName = "";
            InvokePropertyChanged("CalibrationStatusMessage");
            StartEngine(false);
            EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.CalRD, null));
        }

        private void _calibrationManager_OnEndCalibration(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Each stage either writes calibration data or drives the device. When CalibrationData is
        /// non-blank, only CalWR is queued (plus the closing commands for Complete); otherwise the
        /// stage queues the commands that set up its test. Commands run in queue order on the send
        /// engine.
        /// </summary>
        private void _calibrationManager_OnCalibrationEngineRequest(object sender, CalibrationEngineRequest e)
        {
            if (e.Stage == CalibrationStages.Complete)
            {
                if (!String.IsNullOrWhiteSpace(e.CalibrationData))
                    EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.CalWR, e.CalibrationData));

                // Complete always queues TOff, PeltOff and Stop after the optional write.
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.TOff, null));
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.PeltOff, null));
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.Stop, null));
                return;
            }

            if (e.Stage == CalibrationStages.Rotation)
            {
                if (!String.IsNullOrWhiteSpace(e.CalibrationData))
                {
                    EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.CalWR, e.CalibrationData));
                    return;
                }

                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.TOff, null));
                // The rotation test queues TOff, mixing mode "1", the requested speed, then Start.
                // The cast drops the fraction toward zero, so a ValueSet of 150.7 is sent as
                // "150".
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.MMode, "1"));
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.Speed, ((int)e.ValueSet).ToString()));
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.Start, null));
                return;
            }

            if (e.Stage == CalibrationStages.Temperature)
            {
                if (!String.IsNullOrWhiteSpace(e.CalibrationData))
                {
                    EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.CalWR, e.CalibrationData));
                    return;
                }

                // The set point goes out in tenths without a separator. For example, 37.5 formats
                // as "37.5" (or "37,5" in a comma culture), and both removals give "375"; 40
                // formats as "40.0" and so becomes "400".
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.Temp, e.ValueSet.ToString("####.0").Replace(",", "").Replace(".", "")));
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.PeltOn, null));
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.TOn, null));
            }
        }

        /// <summary>
        /// Starts the engine without TOn and lets the manager restore its factory data. It then
        /// queues CalRD, so the 17-part reply updates the wizard through DecodeStatusFrame.
        /// </summary>
        public void RestoreFactoryCalibration()
        {
            StartEngine(false);
            _calibrationManager.RestoreFactoryCalibration();
            EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.CalRD, null));
        }

        #endregion

        #region Configuration

        public bool StartWithHomeScreen
        {
            get { return ConfigurationManager.Configuration.StartWithHomeScreen; }
            set
            {
                // Every configuration setter in this region has this shape: an unchanged value
                // returns before saving. Otherwise the model is changed, passed to
                // SaveConfiguration, and the property is announced.
                ConfigurationModel config = ConfigurationManager.Configuration;
                if (config.StartWithHomeScreen == value)
                    return;

                config.StartWithHomeScreen = value;
                ConfigurationManager.SaveConfiguration(config);
                InvokePropertyChanged("StartWithHomeScreen");
            }
        }

        public string[] COMList
        {
            get { return SerialComm.PortNames; }
        }

        public string SerialPortName
        {
            get { return ConfigurationManager.Configuration.SerialPortName; }
            set
            {
                ConfigurationModel config = ConfigurationManager.Configuration;
                if (config.SerialPortName == value)
                    return;

                config.SerialPortName = value;
                ConfigurationManager.SaveConfiguration(config);
                InvokePropertyChanged("SerialPortName");
                // SetCOMPort builds the new port from the configured name rather than from its
                // argument, so it is called only after the save.
                SetCOMPort(value);
            }
        }

        public string SMTPHost
        {
            get { return ConfigurationManager.Configuration.SMTPHost; }
            set
            {
                ConfigurationModel config = ConfigurationManager.Configuration;
                if (config.SMTPHost == value)
                    return;

                config.SMTPHost = value;
                ConfigurationManager.SaveConfiguration(config);
                InvokePropertyChanged("SMTPHost");
            }
        }

        public string SMTPPort
        {
            get { return ConfigurationManager.Configuration.SMTPPort.ToString(); }
            set
            {
                ConfigurationModel config = ConfigurationManager.Configuration;
                // The bound text is compared with the stored number's text, so "025" against a
                // stored 25 still counts as a change and is saved as 25.
                if (config.SMTPPort.ToString() == value)
                    return;

                int port = 0;
                // A failed parse leaves port at 0, so text such as "abc" saves port 0 and the
                // field then reads "0".
                int.TryParse(value, out port);
                config.SMTPPort = port;
                ConfigurationManager.SaveConfiguration(config);
                InvokePropertyChanged("SMTPPort");
            }
        }

        public string SMTPLogin
        {
            get { return ConfigurationManager.Configuration.SMTPLogin; }
            set
            {
                ConfigurationModel config = ConfigurationManager.Configuration;
                if (config.SMTPLogin == value)
                    return;

                config.SMTPLogin = value;
                ConfigurationManager.SaveConfiguration(config);
                InvokePropertyChanged("SMTPLogin");
            }
        }

        public string SMTPPassword
        {
            get { return ConfigurationManager.Configuration.SMTPPassword; }
            set
            {
                ConfigurationModel config = ConfigurationManager.Configuration;
                if (config.SMTPPassword == value)
                    return;

                config.SMTPPassword = value;
                ConfigurationManager.SaveConfiguration(config);
                InvokePropertyChanged("SMTPPassword");
            }
        }

        public bool SMTPSSL
        {
            get { return ConfigurationManager.Configuration.SMTPSSL; }
            set
            {
                ConfigurationModel config = ConfigurationManager.Configuration;
                if (config.SMTPSSL == value)
                    return;

                config.SMTPSSL = value;
                ConfigurationManager.SaveConfiguration(config);
                InvokePropertyChanged("SMTPSSL");
            }
        }

        public string AlarmMessageSubject
        {
            get { return ConfigurationManager.Configuration.AlarmMessageSubject; }
            set
            {
                ConfigurationModel config = ConfigurationManager.Configuration;
                if (config.AlarmMessageSubject == value)
                    return;

                config.AlarmMessageSubject = value;
                ConfigurationManager.SaveConfiguration(config);
                InvokePropertyChanged("AlarmMessageSubject");
            }
        }

        public string AlarmMessage
        {
            get { return ConfigurationManager.Configuration.AlarmMessage; }
            set
            {
                ConfigurationModel config = ConfigurationManager.Configuration;
                if (config.AlarmMessage == value)
                    return;

                config.AlarmMessage = value;
                ConfigurationManager.SaveConfiguration(config);
                InvokePropertyChanged("AlarmMessage");
            }
        }

        public string AlarmMessageTo
        {
            get { return ConfigurationManager.Configuration.AlarmMessageTo; }
            set
            {
                ConfigurationModel config = ConfigurationManager.Configuration;
                if (config.AlarmMessageTo == value)
                    return;

                config.AlarmMessageTo = value;
                ConfigurationManager.SaveConfiguration(config);
                InvokePropertyChanged("AlarmMessageTo");
            }
        }

        public string AdminLogin
        {
            get { return ConfigurationManager.Configuration.AdminLogin; }
            set
            {
                ConfigurationModel config = ConfigurationManager.Configuration;
                if (config.AdminLogin == value)
                    return;

                // AdminLogin and AdminPassword save like the others but raise no PropertyChanged.
                config.AdminLogin = value;
                ConfigurationManager.SaveConfiguration(config);
            }
        }

        public string AdminPassword
        {
            get { return ConfigurationManager.Configuration.AdminPassword; }
            set
            {
                ConfigurationModel config = ConfigurationManager.Configuration;
                if (config.AdminPassword == value)
                    return;

                config.AdminPassword = value;
                ConfigurationManager.SaveConfiguration(config);
            }
        }

        #endregion

        #region Status

        public SettingsViewModel CurrentSettings
        {
            get { return _currentSettings; }
            set
            {
                if (_currentSettings != null)
                    _currentSettings.SendMessage -= CurrentSettings_SendMessage;

                // Keeps the result of Clone rather than the assigned object, and moves the
                // SendMessage subscription to it. Only the current settings instance therefore
                // sends commands through CurrentSettings_SendMessage. Null is accepted and leaves
                // no subscription.
                _currentSettings = value != null ? value.Clone() : null;

                if (_currentSettings != null)
                    _currentSettings.SendMessage += CurrentSettings_SendMessage;

                InvokePropertyChanged("CurrentSettings");
            }
        }

        public string StatusInfo
        {
            get { return _statusInfo; }
            set
            {
                _statusInfo = value;
                InvokePropertyChanged("StatusInfo");
            }
        }

        public StatusEngineEnum StatusEngine
        {
            get { return _statusEngine; }
            // Assigning announces only the two derived properties, not StatusEngine itself. Any
            // value other than Connecting, Connected or ConnectionError falls to the default text
            // and colour.
            set
            {
                _statusEngine = value;
                InvokePropertyChanged("StatusEngineString");
                InvokePropertyChanged("StatusEngineColor");
            }
        }

        public string StatusEngineString
        {
            get
            {
                switch (StatusEngine)
                {
                    case StatusEngineEnum.Connecting:
                        return "Connecting...";
                    case StatusEngineEnum.Connected:
                        return "Connected";
                    case StatusEngineEnum.ConnectionError:
                        return "Connection error";
                    default:
                        return "Disconnected";
                }
            }
        }

        public string StatusEngineColor
        {
            get
            {
                switch (StatusEngine)
                {
                    case StatusEngineEnum.Connecting:
                        return "#FF9900";
                    case StatusEngineEnum.Connected:
                        return "#579200";
                    case StatusEngineEnum.ConnectionError:
                        return "#e92525";
                    default:
                        return "#a4b4be";
                }
            }
        }

        public string StatusProgram
        {
            get { return _statusProgram; }
            set
            {
                _statusProgram = value;
                InvokePropertyChanged("StatusProgram");
                InvokePropertyChanged("StatusProgramVisibility");
            }
        }

        public string StatusProfile
        {
            get { return _statusProfile; }
            set
            {
                _statusProfile = value;
                InvokePropertyChanged("StatusProfile");
                InvokePropertyChanged("StatusProfileVisibility");
            }
        }

        /// <summary>
        /// Hidden whenever the engine is not working, even if a program name is set.
        /// </summary>
        public bool StatusProgramVisibility
        {
            get { return !String.IsNullOrWhiteSpace(StatusProgram) && EngineWorking; }
        }

        public bool StatusProfileVisibility
        {
            get { return !String.IsNullOrWhiteSpace(StatusProfile) && EngineWorking; }
        }

        public bool TempAlarmVisibility
        {
            // The stored flag can stay true while the getter returns false, because the engine
            // state is combined in on each read.
            get { return _tempAlarmVisibility && EngineWorking; }
            set
            {
                _tempAlarmVisibility = value;
                InvokePropertyChanged("TempAlarmVisibility");
            }
        }

        public bool TempAlarmActive
        {
            get { return _tempAlarmActive && EngineWorking; }
            set
            {
                _tempAlarmActive = value;
                InvokePropertyChanged("TempAlarmActive");
            }
        }

        #endregion

        #region Measurements

        public decimal MeasureTemp
        {
            get { return _measureTemp; }
            set
            {
                _measureTemp = value;
                InvokePropertyChanged("MeasureTemp");

                // The field and every consumer keep Celsius; only the display string is converted.
                // For example, 25.0 becomes 25 × 1.8 + 32 = 77.0 and shows "77.0".
                decimal displayValue = value;
                if (IsTempUnitF)
                    displayValue = value * 1.8m + 32m;

                // The comma replacement keeps a point separator in the display whatever the
                // current culture.
                TempValueString = displayValue.ToString("#0.0").Replace(",", ".");
                // Analytics and the monitor receive the unconverted value, so their statistics and
                // threshold do not depend on the chosen unit.
                AddAnalyticsSample(value);
                TempMonitorPC.Value = value;
            }
        }

        public decimal MeasureAdjTemp
        {
            get { return _measureAdjTemp; }
            set
            {
                _measureAdjTemp = value;
                InvokePropertyChanged("MeasureAdjTemp");

                // decimal.MinValue marks an absent set point. In that case the display is blanked
                // and TempMonitorPC.AdjValue keeps its previous value; only larger values are
                // shown and passed to the monitor.
                if (_measureAdjTemp > decimal.MinValue)
                {
                    decimal displayValue = value;
                    if (IsTempUnitF)
                        displayValue = value * 1.8m + 32m;

                    TempAdjString = displayValue.ToString("#0.0").Replace(",", ".");
                    TempMonitorPC.AdjValue = value;
                    return;
                }

                TempAdjString = "";
            }
        }

        /// <summary>
        /// Last speed sent to the device. DecodeStatusFrame copies it into MeasureSpeed, since the
        /// status frame carries no speed.
        /// </summary>
        public int AdjSpeedLock { get; set; }

        public int MeasureSpeed
        {
            get { return _measureSpeed; }
            set
            {
                if (_measureSpeed == value)
                    return;

                _measureSpeed = value;
                InvokePropertyChanged("MeasureSpeed");
            }
        }

        public int MeasureTimer
        {
            get { return _measureTimer; }
            set
            {
                if (_measureTimer == value)
                    return;

                _measureTimer = value;
                InvokePropertyChanged("MeasureTimer");
                InvokePropertyChanged("MeasureTimerString");
            }
        }

        public string MeasureTimerString
        {
            get
            {
                // For example, 125 seconds gives 2 minutes and 5 seconds, shown as "2:05". Minutes
                // are not padded, so 605 shows "10:05".
                int minutes = MeasureTimer / 60;
                int seconds = MeasureTimer - minutes * 60;
                return String.Format("{0}:{1}", minutes, seconds.ToString("d2"));
            }
        }

        public string TempValueString
        {
            get { return _tempValueString; }
            set
            {
                _tempValueString = value;
                InvokePropertyChanged("TempValueString");
            }
        }

        public string TempAdjString
        {
            get { return _tempAdjString; }
            set
            {
                _tempAdjString = value;
                InvokePropertyChanged("TempAdjString");
            }
        }

        public string TempUnit
        {
            get { return _tempUnit; }
            set
            {
                _tempUnit = value;
                InvokePropertyChanged("TempUnit");
            }
        }

        public bool IsTempUnitC
        {
            get { return _isUnitC; }
            // Each unit flag clears the other, but only assigning true refreshes the display.
            set
            {
                _isUnitC = value;
                _isUnitF = !value;
                if (value)
                {
                    TempUnit = "C";
                    // Reassigning the current values reruns their setters to rebuild the strings
                    // in the new unit. The MeasureTemp setter also reaches AddAnalyticsSample and
                    // TempMonitorPC, so a running analytics session records the current reading
                    // once more.
                    MeasureTemp = MeasureTemp;
                    MeasureAdjTemp = MeasureAdjTemp;
                }
            }
        }

        public bool IsTempUnitF
        {
            get { return _isUnitF; }
            set
            {
                _isUnitF = value;
                _isUnitC = !value;
                if (value)
                {
                    TempUnit = "F";
                    MeasureTemp = MeasureTemp;
                    MeasureAdjTemp = MeasureAdjTemp;
                }
            }
        }

        #endregion

        #region Analytics properties

        public bool IsAnalyticsEnabled
        {
            get { return _isAnalyticsEnabled; }
            // Private setter that only StartAnalytics and StopAnalytics assign. StopEngine toggles
            // the backing field directly, which raises no notice.
            private set
            {
                if (_isAnalyticsEnabled == value)
                    return;

                _isAnalyticsEnabled = value;
                InvokePropertyChanged("IsAnalyticsEnabled");
            }
        }

        public DateTime AnalyticsStartTime
        {
            get { return _analyticsStartTime; }
            set
            {
                if (_analyticsStartTime == value)
                    return;

                _analyticsStartTime = value;
                InvokePropertyChanged("AnalyticsStartTime");
                InvokePropertyChanged("AnalyticsMeasurementTime");
            }
        }

        public DateTime AnalyticsStopTime
        {
            get { return _analyticsStopTime; }
            set
            {
                if (_analyticsStopTime == value)
                    return;

                _analyticsStopTime = value;
                InvokePropertyChanged("AnalyticsStopTime");
                InvokePropertyChanged("AnalyticsMeasurementTime");
            }
        }

        /// <summary>
        /// Empty before any session, "14:03:05 - " while one runs, and both times after
        /// StopAnalytics. StartAnalytics resets the stop time, so a restarted session shows the
        /// open form again.
        /// </summary>
        public string AnalyticsMeasurementTime
        {
            get
            {
                if (AnalyticsStartTime == DateTime.MinValue)
                    return "";

                if (AnalyticsStopTime == DateTime.MinValue)
                    return String.Format("{0} - ", AnalyticsStartTime.ToString("HH:mm:ss"));

                return String.Format("{0} - {1}", AnalyticsStartTime.ToString("HH:mm:ss"), AnalyticsStopTime.ToString("HH:mm:ss"));
            }
        }

        public string AnalyticsCurrentTemp
        {
            get
            {
                // These four strings use the current culture, unlike TempValueString, so a comma
                // culture shows "21,5" here.
                if (!(_analyticsCurrentTemp > decimal.MinValue))
                    return "";

                return _analyticsCurrentTemp.ToString("#0.0");
            }
        }

        public string AnalyticsAverageTemp
        {
            get
            {
                if (!(_analyticsAverageTemp > decimal.MinValue))
                    return "";

                return _analyticsAverageTemp.ToString("#0.0");
            }
        }

        public string AnalyticsMinTemp
        {
            get
            {
                if (!(_analyticsMinTemp < decimal.MaxValue))
                    return "";

                return _analyticsMinTemp.ToString("#0.0");
            }
        }

        public string AnalyticsMaxTemp
        {
            get
            {
                if (!(_analyticsMaxTemp > decimal.MinValue))
                    return "";

                return _analyticsMaxTemp.ToString("#0.0");
            }
        }

        /// <summary>
        /// Grows by one item per reading while analytics runs. Within this class only
        /// StartAnalytics empties it, and notices reuse the same list instance.
        /// </summary>
        public List<AnalyticsDataItem> AnalyticsData { get; private set; }

        /// <summary>
        /// Receives Celsius readings as Value and the set point as AdjValue. Its Overflow event and
        /// LevelOverflow property drive the alarm flags here.
        /// </summary>
        public TemperatureMonitor TempMonitorPC { get; private set; }

        public PlotModel AnalyticsPlotModel { get; set; }

        #endregion

        public ObservableCollection<ProfileModel> Profiles { get; set; }

        public ObservableCollection<ProgramModel> Programs { get; set; }

        /// <summary>
        /// The program's profile becomes the current settings and the engine is started. If the
        /// engine was already working, StartEngine returns at once and SendCurrentSettingsProfile
        /// is what pushes the new profile; on a fresh start, StartEngine queues the profile too.
        /// Success reports EngineWorking, which is false when TestConnection failed.
        /// </summary>
        private void Instance_RunProgramRequest(object sender, RunProgramEventArgs e)
        {
            try
            {
                CurrentSettings = e.Profile.Profile;
                StartEngine(true);
                StatusProgram = e.ProgramName;
                SendCurrentSettingsProfile();
                e.Success = EngineWorking;
            }
            catch (Exception)
            {
                // A failure leaves e.Success at whatever value it already had and only sets the
                // status text.
                StatusInfo = "Run program failed";
            }
        }

        /// <summary>
        /// StopEngine clears both texts as well. Exceptions are swallowed, so this handler never
        /// throws back into the runner.
        /// </summary>
        private void Instance_EndProgramRequest(object sender, EventArgs e)
        {
            try
            {
                StatusProgram = "";
                StatusProfile = "";
                StopEngine();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// CurrentSettings and the collections exist before ProgramRunner is given Programs and
        /// before LoadViewModel fills them. Only the port object is built here, not the engines, so
        /// no command can be queued until StartEngine runs.
        /// </summary>
        public ViewModel()
        {
            CurrentSettings = new SettingsViewModel();
            AnalyticsData = new List<AnalyticsDataItem>();
            Profiles = new ObservableCollection<ProfileModel>();
            Programs = new ObservableCollection<ProgramModel>();

            ProgramRunner.Instance.RunProgramRequest += Instance_RunProgramRequest;
            ProgramRunner.Instance.EndProgramRequest += Instance_EndProgramRequest;
            // The runner keeps this collection instance, which is why LoadViewModel clears and
            // refills it instead of replacing it.
            ProgramRunner.Instance.ProgramList = Programs;

            TempMonitorPC = new TemperatureMonitor();
            TempMonitorPC.Overflow += TempMonitorPC_Overflow;
            TempMonitorPC.PropertyChanged += TempMonitorPC_PropertyChanged;

            LoadViewModel();
            Logger.RegisterViewModel(this);

            dataManager = new DataManager();
            protocolConfig = new ProtocolConfig();
            protocol = new EnviroComProtocol(protocolConfig);

            string com = ConfigurationManager.Configuration.SerialPortName;
            // Uses the same arguments SetCOMPort uses when the port name changes.
            communication = new SerialComm(com, 19200, 200);

            // Assigned through the setter so the calibration handlers get attached.
            CalibrationWizard = CalibrationManager.Instance;
        }

        private void TempMonitorPC_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // LevelOverflow is mirrored into both the alarm indicator and the settings hint, so
            // both clear when the monitor leaves overflow.
            if (e.PropertyName == "LevelOverflow")
            {
                TempAlarmActive = (sender as TemperatureMonitor).LevelOverflow;
                CurrentSettings.AlarmCustomHint = (sender as TemperatureMonitor).LevelOverflow;
            }
        }

        private void TempMonitorPC_Overflow(object sender, WelvaZa.EnviroCom.Engine.OverflowEventArgs e)
        {
            // Overflow while stopped is ignored. Once shown, the alarm stays visible until
            // StartEngine or StopEngine clears it, and SendAlarmEmail is called once per Overflow
            // event.
            if (EngineWorking)
            {
                TempAlarmVisibility = true;
                EmailManager.SendAlarmEmail();
            }
        }

        private void CurrentSettings_SendMessage(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The sender is the settings instance whose property changed. Before the first
                // StartEngine, sendEngine is null, so queuing throws and the catch below discards
                // the error; the profile then goes out with the next StartEngine.
                SettingsViewModel currentSettings = (SettingsViewModel)sender;
                switch (e.PropertyName)
                {
                    case "AdjTemp":
                        // Uses the same tenths encoding as the calibration set point, so 21.5 is
                        // sent as "215".
                        EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.Temp, currentSettings.AdjTemp.ToString("####.0").Replace(",", "").Replace(".", "")));
                        break;
                    case "AdjSpeed":
                        EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.Speed, currentSettings.AdjSpeed.ToString()));
                        // Recorded so that the next status frame shows this speed as MeasureSpeed.
                        AdjSpeedLock = currentSettings.AdjSpeed;
                        break;
                    case "AdjTime":
                        EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.Time, currentSettings.AdjTimer.ToString()));
                        break;
                    case "AdjMixer":
                        EnqueTaskTicket(new SendMessageTicket(currentSettings.AdjMixer ? EnviroComProtocol.Commands.On : EnviroComProtocol.Commands.Off, null));
                        break;
                    case "AdjPelt":
                        EnqueTaskTicket(new SendMessageTicket(currentSettings.AdjPelt ? EnviroComProtocol.Commands.PeltOn : EnviroComProtocol.Commands.PeltOff, null));
                        break;
                    case "MixingModeRotateRock":
                    case "MixingModeStirrer":
                    case "MixingModeStirrerReserve":
                        // The three mixing options share one sender, and each notice sends the
                        // mode that is currently selected.
                        SendConfig_MixingMode(currentSettings);
                        break;
                    case "TimeModeTempOnly":
                    case "TimeModeMixerOnly":
                    case "TimeModeMixerAndTemp":
                        SendConfig_TimerMode(currentSettings);
                        break;
                    case "AlarmLevel1":
                    case "AlarmLevel2":
                    case "AlarmLevel3":
                        SendConfig_Alarm(currentSettings);
                        break;
                    case "AlarmCustomLevelEnable":
                        // The custom alarm is enabled only while the engine works; StartEngine
                        // reapplies this setting on each start.
                        TempMonitorPC.Enabled = EngineWorking ? currentSettings.AlarmCustomLevelEnable : false;
                        break;
                    case "AlarmCustomLevel":
                        // The custom level becomes the monitor's Hysteresis, as StartEngine also
                        // sets it.
                        TempMonitorPC.Hysteresis = currentSettings.AlarmCustomLevel;
                        break;
                }
            }
            catch (Exception)
            {
                //Do nothing
            }
        }

        #region Analytics

        /// <summary>
        /// The samples and statistics are reset before IsAnalyticsEnabled is set.
        /// AddAnalyticsSample ignores readings until the flag is set, so none land in a half-reset
        /// state.
        /// </summary>
        public void StartAnalytics()
        {
            // A second call during a running session does nothing and keeps the existing samples.
            if (IsAnalyticsEnabled)
                return;

            // The session opens even when the connection test inside StartEngine fails.
            StartEngine(true);

            //Start analytics work
            AnalyticsStartTime = DateTime.Now;
            AnalyticsStopTime = DateTime.MinValue;

            AnalyticsData.Clear();
            InvokePropertyChanged("AnalyticsData");

            _analyticsCurrentTemp = decimal.MinValue;
            InvokePropertyChanged("AnalyticsCurrentTemp");

            _analyticsAverageTemp = decimal.MinValue;
            InvokePropertyChanged("AnalyticsAverageTemp");

            _analyticsMinTemp = decimal.MaxValue;
            InvokePropertyChanged("AnalyticsMinTemp");

            _analyticsMaxTemp = decimal.MinValue;
            InvokePropertyChanged("AnalyticsMaxTemp");

            IsAnalyticsEnabled = true;
        }

        /// <summary>
        /// Only clears the flag and stamps the stop time. Samples and statistics stay for display
        /// and SaveAnalytics, and the engine keeps running.
        /// </summary>
        public void StopAnalytics()
        {
            if (!IsAnalyticsEnabled)
                return;

            IsAnalyticsEnabled = false;
            AnalyticsStopTime = DateTime.Now;
        }

        public void AddAnalyticsSample(decimal value)
        {
            if (!IsAnalyticsEnabled)
                return;

            // Fallback for a session whose start time was never stamped; StartAnalytics normally
            // sets it first.
            if (AnalyticsStartTime == DateTime.MinValue)
                AnalyticsStartTime = DateTime.Now;

            _analyticsCurrentTemp = value;
            InvokePropertyChanged("AnalyticsCurrentTemp");

            // The minimum starts at MaxValue and the maximum at MinValue, so a first sample of
            // 21.3 replaces both.
            if (_analyticsMinTemp > value)
            {
                _analyticsMinTemp = value;
                InvokePropertyChanged("AnalyticsMinTemp");
            }

            if (_analyticsMaxTemp < value)
            {
                _analyticsMaxTemp = value;
                InvokePropertyChanged("AnalyticsMaxTemp");
            }

            // Minutes since the start as a float, so 90 s after the start gives 1.5. The cast
            // happens before the division, so float division is used.
            float time = (float)(DateTime.Now - AnalyticsStartTime).TotalSeconds / 60.0f;

            AnalyticsData.Add(new AnalyticsDataItem() { MeasureTime = DateTime.Now, Time = time, Value = value });
            InvokePropertyChanged("AnalyticsData");

            // The mean is recomputed over the whole list on each sample: 20.0, 21.0 and 22.6 give
            // 63.6 / 3 = 21.2. Count is at least one here, because an item was just added.
            var averageValue = AnalyticsData.Sum(o => o.Value) / AnalyticsData.Count;
            if (_analyticsAverageTemp != averageValue)
            {
                _analyticsAverageTemp = averageValue;
                InvokePropertyChanged("AnalyticsAverageTemp");
            }
        }

        /// <summary>
        /// Returns null on success and the caught exception otherwise, so callers check the result
        /// instead of catching.
        /// </summary>
        public Exception SaveAnalytics(string filename)
        {
            try
            {
                if (File.Exists(filename))
                    File.Delete(filename);

                using (StreamWriter SW = File.CreateText(filename))
                {
                    // Written from a copy, so samples appended to AnalyticsData during the loop do
                    // not disturb the enumeration.
                    var dataCopy = AnalyticsData.ToList();
                    // Each line holds the time with milliseconds, a tab, then the value with one
                    // decimal in the current culture, such as "14:03:05.250\t21.5".
                    foreach (var row in dataCopy)
                        SW.WriteLine(string.Format("{0}\t{1}", row.MeasureTime.ToString("HH:mm:ss.fff"), row.Value.ToString("#0.0")));
                }

                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        #endregion

        #region Engine

        /// <summary>
        /// Primes the monitor, builds the send engine and tests the connection. It then starts both
        /// engines, begins polling and queues the start-up commands. When TestConnection fails, it
        /// returns with EngineWorking false and StatusEngine left at Connecting; the built engine
        /// remains in sendEngine but is not started.
        /// </summary>
        public void StartEngine(bool enableStatusMessages = true)
        {
            if (EngineWorking)
                return;

            // Clears a stop flag that an earlier StopEngine may have left set.
            engineBeginStop = false;

            StatusEngine = StatusEngineEnum.Connecting;

            TempAlarmVisibility = false;
            // The monitor gets the last known set point, level and enable state before any reading
            // arrives.
            TempMonitorPC.AdjValue = MeasureAdjTemp;
            TempMonitorPC.Hysteresis = CurrentSettings.AlarmCustomLevel;
            TempMonitorPC.Enabled = CurrentSettings.AlarmCustomLevelEnable;

            sendEngine = new Engine.Engine(protocol, communication, dataManager);
            // Only sendEngine gets these operation handlers; readEngine reports through its
            // tickets' ExecutionCompleted instead.
            sendEngine.TaskCompleted += new OperationCompletedDelegate(engine_TaskCompleted);
            sendEngine.TaskError += new OperationErrorDelegate(engine_TaskError);
            sendEngine.TaskStarted += new OperationStartedDelegate(engine_TaskStarted);

            if (!sendEngine.TestConnection())
                return;

            EngineWorking = true;

            sendEngine.Start();

            readEngine = new Engine.Engine(protocol, communication, dataManager);
            readEngine.Start();

            // One read ticket starts the poll, and readTicket_ExecutionCompleted queues each next
            // one.
            EnqueReadTaskTicket(new ReadMessageTicket());

            EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.TOff, null));
            EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.TOff, null));

            // The whole current profile is queued before the final On.
            SendCurrentSettingsProfile();

            EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.On, null));
            try
            {
                // TOn is the only step skipped when enableStatusMessages is false; the calibration
                // paths pass false.
                if (enableStatusMessages)
                    EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.TOn, null));
            }
            catch
            {
            }
        }

        public void StopEngine()
        {
            // Display state is reset even when the engine is not working, so calling StopEngine
            // while stopped only clears the view.
            CurrentSettings.AlarmCustomHint = false;
            TempAlarmVisibility = false;

            // Setting 0 instead of decimal.MinValue keeps the set point display at "0.0" and
            // passes 0 to the monitor.
            MeasureAdjTemp = 0;
            // The reset is no reading, so analytics does not record it as a sample.
            bool analyticsEnabled = _isAnalyticsEnabled;
            _isAnalyticsEnabled = false;
            MeasureTemp = 0;
            _isAnalyticsEnabled = analyticsEnabled;
            MeasureSpeed = 0;
            AdjSpeedLock = 0;
            MeasureTimer = 0;

            StatusProgram = "";
            StatusProfile = "";
            CurrentSettings.Name = "";

            if (!EngineWorking)
                return;

            // Set before anything else is queued, so readTicket_ExecutionCompleted ends the
            // polling chain as soon as the next read completes.
            engineBeginStop = true;
            ProgramRunner.Instance.StopAllPrograms(true);

            try
            {
                // The shutdown order on the queue is TOff, Stop, PeltOff, Off. Errors while
                // queuing are discarded, so the teardown still goes ahead.
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.TOff, null));
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.Stop, null));
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.PeltOff, null));
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.Off, null));
            }
            catch
            {
            }

            // The port is kept here, as SetCOMPort may put a new one in its place meanwhile.
            ICommunication stoppedCommunication = communication;

            // The stop commands above are still queued on the send engine. sendEngine.Stop lets
            // them reach the device before its worker ends, so the port closes after them.
            // EngineWorking stays true until then, so a StartEngine call made meanwhile returns
            // without starting.
            Task.Delay(3000).ContinueWith(_ => {
                // Each stop and the close are wrapped separately, so one failure does not skip the
                // rest or leave EngineWorking set.
                try
                {
                    if (sendEngine != null)
                        sendEngine.Stop();
                }
                catch
                { }

                try
                {
                    if (readEngine != null)
                        readEngine.Stop();
                }
                catch
                { }

                try
                {
                    stoppedCommunication.Close();
                }
                catch
                { }

                engineBeginStop = false;
                EngineWorking = false;

                StatusEngine = StatusEngineEnum.Disconnected;
            });
        }

        #endregion

        #region Initializations

        /// <summary>
        /// Queues the full settings set in a fixed order, then records the profile name and speed.
        /// It needs a created sendEngine, which StartEngine provides.
        /// </summary>
        public void SendCurrentSettingsProfile()
        {
            SettingsViewModel currentSettings = CurrentSettings;
            // Uses the same tenths encoding as elsewhere: 37.5 goes out as "375".
            EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.Temp, currentSettings.AdjTemp.ToString("####.0").Replace(",", "").Replace(".", "")));
            EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.Speed, currentSettings.AdjSpeed.ToString()));
            EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.Time, currentSettings.AdjTimer.ToString()));
            SendConfig_MixingMode(currentSettings);
            EnqueTaskTicket(new SendMessageTicket(currentSettings.AdjMixer ? EnviroComProtocol.Commands.On : EnviroComProtocol.Commands.Off, null));
            EnqueTaskTicket(new SendMessageTicket(currentSettings.AdjPelt ? EnviroComProtocol.Commands.PeltOn : EnviroComProtocol.Commands.PeltOff, null));
            SendConfig_TimerMode(currentSettings);
            SendConfig_Alarm(currentSettings);

            StatusProfile = currentSettings.Name;
            // Makes the next status frame report this speed.
            AdjSpeedLock = currentSettings.AdjSpeed;
        }

        private void SendConfig_MixingMode(SettingsViewModel settings)
        {
            // Stirrer takes precedence over StirrerReserve. When neither is set, mode "1" is sent,
            // which is also the RotateRock case.
            if (settings.MixingModeStirrer)
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.MMode, "2"));
            else
                if (settings.MixingModeStirrerReserve)
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.MMode, "3"));
            else
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.MMode, "1"));
        }

        private void SendConfig_TimerMode(SettingsViewModel settings)
        {
            // MixerOnly sends "1" and TempOnly "2"; anything else, including MixerAndTemp, sends
            // "3".
            if (settings.TimeModeMixerOnly)
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.TMode, "1"));
            else
                if (settings.TimeModeTempOnly)
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.TMode, "2"));
            else
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.TMode, "3"));
        }

        private void SendConfig_Alarm(SettingsViewModel settings)
        {
            // Level1 sends "1" and Level3 "3"; otherwise "2" is sent, so Level2 is also the
            // default.
            if (settings.AlarmLevel1)
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.Alarm, "1"));
            else
                if (settings.AlarmLevel3)
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.Alarm, "3"));
            else
                EnqueTaskTicket(new SendMessageTicket(EnviroComProtocol.Commands.Alarm, "2"));
        }
        #endregion

        #region Ticket queue

        private void EnqueTaskTicket(TaskTicketBase ticket)
        {
            // The handler detaches itself on completion, so finished tickets keep no reference
            // back to this view model.
            ticket.ExecutionCompleted += new TaskCompletedDelegate(ticket_ExecutionCompleted);
            // Throws NullReferenceException if no StartEngine has run yet, since sendEngine is
            // then null.
            sendEngine.EnqueueTask(ticket);

        }

        private void EnqueReadTaskTicket(TaskTicketBase ticket)
        {
            ticket.ExecutionCompleted += new TaskCompletedDelegate(readTicket_ExecutionCompleted);
            readEngine.EnqueueTask(ticket);

        }

        private void ticket_ExecutionCompleted(object sender, TaskTicketCompletedEventArgs e)
        {
            (sender as TaskTicketBase).ExecutionCompleted -= ticket_ExecutionCompleted;
        }

        private void readTicket_ExecutionCompleted(object sender, TaskTicketCompletedEventArgs e)
        {
            // During or after a stop, the completed ticket is neither unsubscribed nor followed by
            // another read, which ends the polling chain.
            if (!EngineWorking || engineBeginStop)
                return;

            TaskTicketBase eventSource = sender as TaskTicketBase;
            eventSource.ExecutionCompleted -= readTicket_ExecutionCompleted;

            string message = null;

            // Exactly one read ticket is outstanding at a time: each completed read queues the
            // next, whether or not it carried a message.
            if (e.TicketResultState == TaskState.Completed)
            {
                if (sender is ReadMessageTicket)
                {
                    message = (sender as ReadMessageTicket).Message;
                    if (message != null)
                        DecodeStatusFrame(message);
                }

                EnqueReadTaskTicket(new ReadMessageTicket());
            }
            else
            if (e.TicketResultState == TaskState.Failed)
            {
                // On failure the status shows the error. After 3 seconds it returns to Connecting
                // and a new read is queued as a retry; other result states end the chain.
                StatusEngine = StatusEngineEnum.ConnectionError;

                Task.Delay(3000).ContinueWith(_ =>
                {
                    StatusEngine = StatusEngineEnum.Connecting;

                    EnqueReadTaskTicket(new ReadMessageTicket());
                });

            }
        }
        #endregion

        /// <summary>
        /// Decodes text string sent from device 
        /// </summary>
        private bool DecodeStatusFrame(string message)
        {
            // Returns true only for a three-part status frame decoded to the end. Calibration
            // frames and unrecognised text return false, and any exception is swallowed.
            bool result = false;

            try
            {
                if (!String.IsNullOrWhiteSpace(message))
                {
                    message = message.Trim();
                    // Commas become points for InvariantCulture parsing, and each double space
                    // becomes one, so "37.0  12:05 36.8" still splits into three parts. A run of
                    // three spaces still leaves an empty part, and the frame is dropped.
                    message = message.Replace(",", ".").Replace("  ", " ");

                    string[] splitParts = message.Split(' ');

                    // The three parts are the set point, the mm:ss timer and the measured
                    // temperature. "37.0 12:05 36.8" gives MeasureAdjTemp 37.0, MeasureTimer 12 ×
                    // 60 + 5 = 725 and MeasureTemp 36.8.
                    if (splitParts.Length == 3)
                    {
                        decimal temperature;
                        if (decimal.TryParse(splitParts[0].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out temperature))
                            MeasureAdjTemp = temperature;

                        if (decimal.TryParse(splitParts[2].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out temperature))
                            MeasureTemp = temperature;

                        int minutes = 0;
                        int seconds = 0;
                        // A timer without a colon makes timeParts[1] throw. The catch then ends
                        // decoding after both temperatures were applied, and the status does not
                        // become Connected.
                        string[] timeParts = splitParts[1].Trim().Split(':');
                        if (int.TryParse(timeParts[0].Trim(), out minutes) && int.TryParse(timeParts[1].Trim(), out seconds))
                        {
                            MeasureTimer = (minutes * 60) + seconds;
                        }

                        // The frame has no speed, so the last commanded speed is shown.
                        MeasureSpeed = this.AdjSpeedLock;

                        // A good frame is what moves the status from Connecting or ConnectionError
                        // to Connected.
                        StatusEngine = StatusEngineEnum.Connected;
                        result = true;
                    }
                    else
                    if (splitParts.Length == 17)
                    {
                        // Seventeen parts are the calibration coefficients answering CalRD; they
                        // are passed on, rejoined with single spaces.
                        CalibrationWizard.SetCalibration(String.Join(" ", splitParts));
                        
                        //send back notification about calibration data is recieved
                        InvokePropertyChanged("IsCalibrationNextEnabled");
                        InvokePropertyChanged("CalibrationStatusMessage");
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// The engine is stopped and the port closed before a new SerialComm is built from the
        /// saved port name. It uses the same parameters as the constructor. A running engine
        /// closes its port itself once the stop commands have gone out.
        /// </summary>
        private void SetCOMPort(string portName)
        {
            // Any exception, including one from building the new SerialComm, is discarded, and
            // communication keeps whatever it last held.
            try
            {
                StopEngine();
                if (!EngineWorking)
                    communication.Close();

                string com = ConfigurationManager.Configuration.SerialPortName;
                communication = new SerialComm(com, 19200, 200);
            }
            catch (Exception)
            {
            }
        }

        private void engine_TaskStarted(object sender, OperationStartedEventArgs e)
        {
        }

        private void engine_TaskError(object sender, OperationErrorEventArgs e)
        {
        }

        private void engine_TaskCompleted(object sender, OperationCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Fills the existing collections from configuration instead of replacing them, so
        /// references held elsewhere, such as the runner's ProgramList, stay valid.
        /// </summary>
        private void LoadViewModel()
        {
            ConfigurationModel config = ConfigurationManager.Configuration;

            Profiles.Clear();
            foreach (ProfileModel m in config.Profiles)
            {
                Profiles.Add(m);
            }

            Programs.Clear();
            foreach (ProgramModel m in config.Programs)
            {
                // List is not stored, so each step is pointed back at its program's steps.
                foreach (ProgramItemViewModel item in m.Program.ProgramItems)
                {
                    item.List = m.Program.ProgramItems;
                }
                Programs.Add(m);
            }
        }

        public void InvokePropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the test and the call cannot make it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
