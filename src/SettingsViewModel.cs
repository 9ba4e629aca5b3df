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
                Choose(value, ref _mixingModeRotateRock, ref _mixingModeStirrer, ref _mixingModeStirrerReserve,
                    "MixingModeRotateRock", "MixingModeStirrer", "MixingModeStirrerReserve");
            }
        }

        public bool MixingModeStirrer
        {
            get { return _mixingModeStirrer; }
            set
            {
                Choose(value, ref _mixingModeStirrer, ref _mixingModeRotateRock, ref _mixingModeStirrerReserve,
                    "MixingModeStirrer", "MixingModeRotateRock", "MixingModeStirrerReserve");
            }
        }

        public bool MixingModeStirrerReserve
        {
            get { return _mixingModeStirrerReserve; }
            set
            {
                Choose(value, ref _mixingModeStirrerReserve, ref _mixingModeRotateRock, ref _mixingModeStirrer,
                    "MixingModeStirrerReserve", "MixingModeRotateRock", "MixingModeStirrer");
            }
        }

        public bool TimeModeTempOnly
        {
            get { return _timeModeTempOnly; }
            set
            {
                Choose(value, ref _timeModeTempOnly, ref _timeModeMixerOnly, ref _timeModeMixerAndTemp,
                    "TimeModeTempOnly", "TimeModeMixerOnly", "TimeModeMixerAndTemp");
            }
        }

        public bool TimeModeMixerOnly
        {
            get { return _timeModeMixerOnly; }
            set
            {
                Choose(value, ref _timeModeMixerOnly, ref _timeModeTempOnly, ref _timeModeMixerAndTemp,
                    "TimeModeMixerOnly", "TimeModeTempOnly", "TimeModeMixerAndTemp");
            }
        }

        public bool TimeModeMixerAndTemp
        {
            get { return _timeModeMixerAndTemp; }
            set
            {
                Choose(value, ref _timeModeMixerAndTemp, ref _timeModeTempOnly, ref _timeModeMixerOnly,
                    "TimeModeMixerAndTemp", "TimeModeTempOnly", "TimeModeMixerOnly");
            }
        }

        public bool AlarmLevel1
        {
            get { return _alarmLevel1; }
            set
            {
                Choose(value, ref _alarmLevel1, ref _alarmLevel2, ref _alarmLevel3,
                    "AlarmLevel1", "AlarmLevel2", "AlarmLevel3");
            }
        }

        public bool AlarmLevel2
        {
            get { return _alarmLevel2; }
            set
            {
                Choose(value, ref _alarmLevel2, ref _alarmLevel1, ref _alarmLevel3,
                    "AlarmLevel2", "AlarmLevel1", "AlarmLevel3");
            }
        }

        public bool AlarmLevel3
        {
            get { return _alarmLevel3; }
            set
            {
                Choose(value, ref _alarmLevel3, ref _alarmLevel1, ref _alarmLevel2,
                    "AlarmLevel3", "AlarmLevel1", "AlarmLevel2");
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
            return JsonConvert.DeserializeObject<SettingsViewModel>(json);
        }

        /// <summary>
        /// Keeps a radio group to exactly one choice whatever order WPF writes in: a true chooses
        /// <paramref name="name"/>, clears its two siblings and sends once; a false is dropped, as
        /// it would either change nothing or leave the group empty (e.g. the sibling unchecked while
        /// still bound to the program step being left).
        /// </summary>
        private void Choose(bool value, ref bool chosen, ref bool other1, ref bool other2,
            string name, string name1, string name2)
        {
            if (!value)
            {
                return;
            }
            chosen = true;
            other1 = false;
            other2 = false;
            InvokePropertyChanged(name);
            InvokePropertyChanged(name1);
            InvokePropertyChanged(name2);
            InvokeSendMessage(name);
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
