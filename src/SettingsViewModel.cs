using Newtonsoft.Json;
using System.ComponentModel;

namespace WelvaZa.EnviroCom
{
    /// <summary>
    /// The device settings edited on the dashboard and stored with profiles and program steps.
    /// The on/off, mode and alarm setters raise SendMessage with their own name, so each change
    /// sends only its command. AdjTemp, AdjSpeed and AdjTimer are sent only when an adjust button
    /// calls InvokeSendMessage ("AdjTemp", "AdjSpeed" or "AdjTime").
    /// </summary>
    public class SettingsViewModel : INotifyPropertyChanged
    {
        private string _name;
        private decimal _adjTemp;
        private int _adjSpeed;
        private int _adjTimer;
        private bool _adjMixer;
        private bool _adjPelt;
        private bool _mixingModeRotateRock = true;
        private bool _mixingModeStirrer;
        private bool _mixingModeStirrerReserve;
        private bool _timeModeTempOnly;
        private bool _timeModeMixerOnly;
        private bool _timeModeMixerAndTemp = true;
        private bool _alarmLevel1;
        private bool _alarmLevel2 = true;
        private bool _alarmLevel3;
        private bool _alarmCustomLevelEnable;
        private decimal _alarmCustomLevel;
        private bool _alarmCustomHint;

        /// <summary>
        /// Raised with the name of the setting whose command should be sent to the device.
        /// </summary>
        public event PropertyChangedEventHandler SendMessage;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                InvokePropertyChanged("Name");
            }
        }

        /// <summary>
        /// Set point in °C.
        /// </summary>
        public decimal AdjTemp
        {
            get { return _adjTemp; }
            set
            {
                _adjTemp = value;
                InvokePropertyChanged("AdjTemp");
            }
        }

        public int AdjSpeed
        {
            get { return _adjSpeed; }
            set
            {
                _adjSpeed = value;
                InvokePropertyChanged("AdjSpeed");
            }
        }

        /// <summary>
        /// Timer in minutes.
        /// </summary>
        public int AdjTimer
        {
            get { return _adjTimer; }
            set
            {
                _adjTimer = value;
                InvokePropertyChanged("AdjTimer");
            }
        }

        public bool AdjMixer
        {
            get { return _adjMixer; }
            set
            {
                _adjMixer = value;
                InvokePropertyChanged("AdjMixer");
                InvokeSendMessage("AdjMixer");
            }
        }

        public bool AdjPelt
        {
            get { return _adjPelt; }
            set
            {
                _adjPelt = value;
                InvokePropertyChanged("AdjPelt");
                InvokeSendMessage("AdjPelt");
            }
        }

        public bool MixingModeRotateRock
        {
            get { return _mixingModeRotateRock; }
            set
            {
                _mixingModeRotateRock = value;
                InvokePropertyChanged("MixingModeRotateRock");
                InvokeSendMessage("MixingModeRotateRock");
            }
        }

        public bool MixingModeStirrer
        {
            get { return _mixingModeStirrer; }
            set
            {
                _mixingModeStirrer = value;
                InvokePropertyChanged("MixingModeStirrer");
                InvokeSendMessage("MixingModeStirrer");
            }
        }

        public bool MixingModeStirrerReserve
        {
            get { return _mixingModeStirrerReserve; }
            set
            {
                _mixingModeStirrerReserve = value;
                InvokePropertyChanged("MixingModeStirrerReserve");
                InvokeSendMessage("MixingModeStirrerReserve");
            }
        }

        public bool TimeModeTempOnly
        {
            get { return _timeModeTempOnly; }
            set
            {
                _timeModeTempOnly = value;
                InvokePropertyChanged("TimeModeTempOnly");
                InvokeSendMessage("TimeModeTempOnly");
            }
        }

        public bool TimeModeMixerOnly
        {
            get { return _timeModeMixerOnly; }
            set
            {
                _timeModeMixerOnly = value;
                InvokePropertyChanged("TimeModeMixerOnly");
                InvokeSendMessage("TimeModeMixerOnly");
            }
        }

        public bool TimeModeMixerAndTemp
        {
            get { return _timeModeMixerAndTemp; }
            set
            {
                _timeModeMixerAndTemp = value;
                InvokePropertyChanged("TimeModeMixerAndTemp");
                InvokeSendMessage("TimeModeMixerAndTemp");
            }
        }

        public bool AlarmLevel1
        {
            get { return _alarmLevel1; }
            set
            {
                _alarmLevel1 = value;
                InvokePropertyChanged("AlarmLevel1");
                InvokeSendMessage("AlarmLevel1");
            }
        }

        public bool AlarmLevel2
        {
            get { return _alarmLevel2; }
            set
            {
                _alarmLevel2 = value;
                InvokePropertyChanged("AlarmLevel2");
                InvokeSendMessage("AlarmLevel2");
            }
        }

        public bool AlarmLevel3
        {
            get { return _alarmLevel3; }
            set
            {
                _alarmLevel3 = value;
                InvokePropertyChanged("AlarmLevel3");
                InvokeSendMessage("AlarmLevel3");
            }
        }

        public bool AlarmCustomLevelEnable
        {
            get { return _alarmCustomLevelEnable; }
            set
            {
                _alarmCustomLevelEnable = value;
                InvokePropertyChanged("AlarmCustomLevelEnable");
                InvokeSendMessage("AlarmCustomLevelEnable");
            }
        }

        /// <summary>
        /// The custom alarm band in °C around the set point.
        /// </summary>
        public decimal AlarmCustomLevel
        {
            get { return _alarmCustomLevel; }
            set
            {
                _alarmCustomLevel = value;
                InvokePropertyChanged("AlarmCustomLevel");
                InvokeSendMessage("AlarmCustomLevel");
            }
        }

        /// <summary>
        /// Shows that the custom alarm fired; runtime state only, not stored.
        /// </summary>
        [JsonIgnore]
        public bool AlarmCustomHint
        {
            get { return _alarmCustomHint; }
            set
            {
                _alarmCustomHint = value;
                InvokePropertyChanged("AlarmCustomHint");
            }
        }

        /// <summary>
        /// A deep copy made by a JSON round trip, which drops [JsonIgnore] members and carries no
        /// event subscribers.
        /// </summary>
        public SettingsViewModel Clone()
        {
            var json = JsonConvert.SerializeObject(this);
            var clone = JsonConvert.DeserializeObject<SettingsViewModel>(json);
            return clone;
        }

        public void InvokeSendMessage(string propertyName)
        {
            if (this.SendMessage != null)
            {
                this.SendMessage(this,
                    new PropertyChangedEventArgs(propertyName));
            }
        }

        #region INotifyPropertyChanged members
        public event PropertyChangedEventHandler PropertyChanged;
        public void InvokePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this,
                    new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
