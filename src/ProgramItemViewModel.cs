/*
 * One step of a program: a named settings profile (Profile) that is applied for the time given in
 * Duration. The step keeps a link to the collection that holds it, so it can report its 1-based
 * position and raise Index and NameExt changes whenever that collection changes. StartTime and
 * InProgress are runtime state set by ProgramRunner, and they are kept out of JSON like List and
 * TotalMinutes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace WelvaZa.EnviroCom
{
    public class ProgramItemViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<ProgramItemViewModel> _programItems;
        private SettingsViewModel _profile;
        private string _name;
        private string _description;
        private string _duration;
        private bool _inProgress;
        private DateTime? _startTime;

        /// <summary>
        /// Not serialized, so items restored from JSON have no list until one is assigned.
        /// Assigning null throws when the handler is attached.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<ProgramItemViewModel> List
        {
            get
            {
                return _programItems;
            }
            set
            {
                if (_programItems != null)
                {
                    _programItems.CollectionChanged -= ProgramItems_CollectionChanged;
                }

                _programItems = value;
                _programItems.CollectionChanged += ProgramItems_CollectionChanged;
            }
        }

        public SettingsViewModel Profile
        {
            get
            {
                return _profile;
            }
            set
            {
                _profile = value;
                InvokePropertyChanged("Profile");
            }
        }

        public int Index
        {
            get
            {
                // Example: an item at IndexOf 2 gives 3. With no list, it gives 1. An item not
                // found in its list gives IndexOf -1, so it shows 0.
                int value = _programItems != null ? _programItems.IndexOf(this) : 0;
                return ++value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                // Keeps the profile's name in step with the step's name. This throws if Profile
                // has been set to null.
                Profile.Name = value;

                InvokePropertyChanged("Name");
                InvokePropertyChanged("NameExt");
            }
        }

        public string NameExt
        {
            get
            {
                // Example: Index 3 and Name "Heat" give "3. Heat".
                return String.Format("{0}. {1}", Index, Name);
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                InvokePropertyChanged("Description");
            }
        }

        public string Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
                InvokePropertyChanged("Duration");
                // TotalMinutes is derived from Duration, so its change is raised here as well.
                InvokePropertyChanged("TotalMinutes");
            }
        }

        /// <summary>
        /// Accepts "h:mm" or a plain number of minutes, with spaces allowed around the parts.
        /// "1:30" gives 90, " 2 : 05 " gives 125, and "45" gives 45. "1:75" gives 0 because minutes
        /// must be below 60. "1:2:3" gives 0 because it is neither form, and so does null.
        /// </summary>
        [JsonIgnore]
        public int TotalMinutes
        {
            get
            {
                int minutes = 0;

                if (Duration != null)
                {
                    string[] timeString = Duration.Split(':');
                    if (timeString.Length == 2)
                    {
                        int hours = 0, min = 0;

                        if (Int32.TryParse(timeString[0].Trim(), out hours) && Int32.TryParse(timeString[1].Trim(), out min))
                        {
                            if (hours >= 0 && min >= 0 && min < 60)
                                minutes = (60 * hours) + min;
                        }
                    }
                    else
                    {
                        Int32.TryParse(Duration.Trim(), out minutes);
                    }
                }

                return minutes;
            }
        }

        [JsonIgnore]
        public DateTime? StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                _startTime = value;
                InvokePropertyChanged("StartTime");
            }
        }


        [JsonIgnore]
        public bool InProgress
        {
            get
            {
                return _inProgress;
            }
            set
            {
                _inProgress = value;
                InvokePropertyChanged("InProgress");
            }
        }

        public ProgramItemViewModel(ObservableCollection<ProgramItemViewModel> list = null)
        {
            // Each step gets its own new profile instance.
            _profile = new SettingsViewModel();

            if (list != null)
            {
                List = list;
            }
        }

        /// <summary>
        /// Any insert, remove or move can shift this item's position, so the display values based
        /// on position are refreshed.
        /// </summary>
        private void ProgramItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            InvokePropertyChanged("Index");
            InvokePropertyChanged("NameExt");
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
