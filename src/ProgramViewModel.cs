/*
 * A named program made of ordered steps, plus run state (StartTime, StopTime, InProgress) that
 * ProgramRunner sets. The getters derive the Enabled flag, the colours and the status text from
 * that state for binding. Every run-state and display member is excluded from JSON, so Clone
 * copies only the name and steps. The setters raise changes for each derived property, so bound
 * views update together.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;

namespace WelvaZa.EnviroCom
{
    public class ProgramViewModel : INotifyPropertyChanged
    {
        private string _name = null;
        private bool _inProgress = false;
        private DateTime? _startTime = null;
        private DateTime? _stopTime = null;

        public ObservableCollection<ProgramItemViewModel> ProgramItems { get; set; }

        [JsonIgnore]
        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;

                // StartTime feeds StartTimeString, Enabled, the colours and the label, so all of
                // them are announced.
                InvokePropertyChanged("StartTimeString");
                InvokePropertyChanged("StartTime");
                InvokePropertyChanged("Enabled");
                InvokePropertyChanged("BgColor");
                InvokePropertyChanged("ForeColor");
                InvokePropertyChanged("StatusLabel");
            }
        }

        [JsonIgnore]
        public string StartTimeString
        {
            // Formatted with the current culture's default date-time pattern, or empty when there
            // is no start time.
            get { return StartTime == null ? "" : StartTime.Value.ToString(); }
        }

        [JsonIgnore]
        public DateTime? StopTime
        {
            get { return _stopTime; }
            set
            {
                _stopTime = value;

                InvokePropertyChanged("StopTime");
                InvokePropertyChanged("Enabled");
                InvokePropertyChanged("BgColor");
                InvokePropertyChanged("ForeColor");
                InvokePropertyChanged("StatusLabel");
            }
        }

        [JsonIgnore]
        public bool Enabled
        {
            // True while running, or when scheduled (start set, no stop yet). Once StopTime is set
            // and InProgress is false, it is false. ProgramRunner uses this to pick which programs
            // to act on.
            get
            {
                if (InProgress == false)
                {
                    if (StartTime != null && StopTime == null)
                    {
                        return true;
                    }

                    return false;
                }
                
                return true;
            }
        }

        [JsonIgnore]
        public bool InProgress
        {
            get { return _inProgress; }
            set
            {
                _inProgress = value;

                InvokePropertyChanged("InProgress");
                InvokePropertyChanged("Enabled");
                InvokePropertyChanged("BgColor");
                InvokePropertyChanged("ForeColor");
                InvokePropertyChanged("StatusLabel");
            }
        }

        [JsonIgnore]
        public Brush BgColor
        {
            // Running and scheduled programs share the same green gradient. Every other state is
            // grey. A new brush is built on each read.
            get
            {
                if (InProgress)
                    return new LinearGradientBrush(Color.FromRgb(0x65, 0xa9, 0x00), Color.FromRgb(0x57, 0x92, 0x00), 90);

                if (Enabled)
                    return new LinearGradientBrush(Color.FromRgb(0x65, 0xa9, 0x00), Color.FromRgb(0x57, 0x92, 0x00), 90);

                return new LinearGradientBrush(Color.FromRgb(211, 218, 223), Color.FromRgb(193, 206, 214), 90);
            }
        }

        [JsonIgnore]
        public Brush ForeColor
        {
            get
            {
                // White text on the green background for running or scheduled programs, dark blue
                // text otherwise.
                if (Enabled)
                    return new SolidColorBrush(Color.FromRgb(255, 255, 255));

                return new SolidColorBrush(Color.FromRgb(0x0A, 0x47, 0x6D));
            }
        }


        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                InvokePropertyChanged("Name");
            }
        }

        [JsonIgnore]
        public string StatusLabel
        {
            get
            {
                // Running is checked first, so a running program shows "IN PROGRESS" rather than
                // "ACTIVE".
                if (InProgress)
                    return "IN PROGRESS";

                if (Enabled)
                    return "ACTIVE";

                return "";
            }
        }

        public ProgramViewModel()
        {
            ProgramItems = new ObservableCollection<ProgramItemViewModel>();
        }

        /// <summary>
        /// Deep copy by a JSON round trip. The copy has no start or stop time and is not running,
        /// it has no event subscribers, and its steps come back without a List link, so their Index
        /// reads 1.
        /// </summary>
        public ProgramViewModel Clone()
        {
            var json = JsonConvert.SerializeObject(this);
            return JsonConvert.DeserializeObject<ProgramViewModel>(json);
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
