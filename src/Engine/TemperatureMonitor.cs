/*
 * Watches a stream of readings around a set point (AdjValue) and raises Overflow once per
 * excursion beyond a band of ±Hysteresis. Setting Value runs Calculate. Calculate arms the monitor
 * (Lock) when a reading crosses the set point. While armed, the first reading at or past either
 * band edge disarms it, sets the matching overflow flag and raises the event. Changing Enabled,
 * Hysteresis or AdjValue calls Reset, which recomputes the band edges and clears the lock and both
 * flags. Example: AdjValue 25 and Hysteresis 2 give edges 23 and 27. Readings 24 then 25.5 arm the
 * monitor, 27.1 raises a High overflow, and a later fall through 25 arms it again and clears
 * HighOverflow.
 */
using System;
using System.ComponentModel;

namespace WelvaZa.EnviroCom.Engine
{
    public class TemperatureMonitor: INotifyPropertyChanged
    {
        public event EventHandler<OverflowEventArgs> Overflow;

        private decimal _hysteresis;
        private decimal _value;
        /// <summary>
        /// The previous reading, used to spot a crossing of the set point. It is updated only when
        /// Calculate gets past its Enabled and Hysteresis guard, and Reset does not clear it.
        /// </summary>
        private decimal _lastValue;
        private decimal _adjValue;

        private decimal _lowValue;
        private decimal _highValue;
        private bool _lock;
        private bool _highOverflow;
        private bool _lowOverflow;
        private bool _enabled;

        /// <summary>
        /// Calls Reset on every assignment, even when the value is unchanged.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                InvokePropertyChanged("Enabled");
                Reset();
            }
        }

        public decimal Hysteresis
        {
            get { return _hysteresis; }
            set
            {
                _hysteresis = value;
                InvokePropertyChanged("Hysteresis");
                Reset();
            }
        }

        /// <summary>
        /// Unlike Enabled and Hysteresis, this setter only calls Reset when the value actually
        /// changes.
        /// </summary>
        public decimal AdjValue
        {
            get { return _adjValue; }
            set
            {
                if (_adjValue == value)
                    return;

                _adjValue = value;
                InvokePropertyChanged("AdjValue");
                Reset();
            }
        }

        /// <summary>
        /// Every assignment runs Calculate, even when the reading repeats.
        /// </summary>
        public decimal Value
        {
            get { return _value; }
            set
            {
                _value = value;
                InvokePropertyChanged("Value");
                Calculate();
            }
        }

        public decimal LowLevel
        {
            get { return _lowValue; }
            private set
            {
                _lowValue = value;
                InvokePropertyChanged("LowLevel");
            }
        }

        public decimal HighLevel
        {
            get { return _highValue; }
            private set
            {
                _highValue = value;
                InvokePropertyChanged("HighLevel");
            }
        }

        public bool Lock
        {
            get { return _lock; }
            private set
            {
                _lock = value;
                InvokePropertyChanged("Lock");
            }
        }

        /// <summary>
        /// Has no field of its own. Both overflow setters raise a change for it.
        /// </summary>
        public bool LevelOverflow
        {
            get { return HighOverflow || LowOverflow; }
        }

        public bool HighOverflow
        {
            get { return _highOverflow; }
            private set
            {
                _highOverflow = value;
                InvokePropertyChanged("HighOverflow");
                InvokePropertyChanged("LevelOverflow");
            }
        }

        public bool LowOverflow
        {
            get { return _lowOverflow; }
            private set
            {
                _lowOverflow = value;
                InvokePropertyChanged("LowOverflow");
                InvokePropertyChanged("LevelOverflow");
            }
        }

        public TemperatureMonitor()
        {
        }

        public void Reset()
        {
            LowLevel = AdjValue - Hysteresis;
            HighLevel = AdjValue + Hysteresis;
            Lock = false;
            HighOverflow = false;
            LowOverflow = false;
        }

        /// <summary>
        /// Does nothing while disabled or when Hysteresis is 0. In that case _lastValue stays
        /// stale, so the first reading after re-enabling is compared with an older one.
        /// </summary>
        public void Calculate()
        {
            if (!Enabled || Hysteresis == 0)
                return;

            if (Lock)
            {
                // The High edge is tested first. When hysteresis is positive, both edges can never
                // be met at once.
                if (Value >= HighLevel)
                {
                    Lock = false;
                    HighOverflow = true;

                    OnOverflow(new OverflowEventArgs()
                    {
                        OverflowType = OverflowLevel.High,
                        AdjValue = AdjValue,
                        Hysteresis = Hysteresis,
                        Value = Value,
                        OverflowValue = HighLevel
                    });
                }
                else if (Value <= LowLevel)
                {
                    Lock = false;
                    LowOverflow = true;

                    OnOverflow(new OverflowEventArgs()
                    {
                        OverflowType = OverflowLevel.Low,
                        AdjValue = AdjValue,
                        Hysteresis = Hysteresis,
                        Value = Value,
                        OverflowValue = LowLevel
                    });
                }
            }
            else
            {
                // An unchanged reading takes the falling branch, where the crossing test is false,
                // so the monitor stays unarmed.
                if (_lastValue < Value)
                {
                    // если идет по возрастанию и был переход через заданный уровень, то блокировка
                    Lock = (_lastValue < AdjValue && Value >= AdjValue);
                }
                else
                {
                    // если идет по убыванию и был переход через заданных уровень, то блокировка
                    Lock = (_lastValue > AdjValue && Value <= AdjValue);
                }

                // если блокировка установлена, то сбрасывам ошибки переполнения
                if (Lock)
                {
                    // Arming clears any earlier overflow, so the flags only describe the current
                    // excursion.
                    HighOverflow = false;
                    LowOverflow = false;
                }
            }

            _lastValue = Value;
        }

        /// <summary>
        /// Copies the delegate to a local before the null check, then calls handlers synchronously.
        /// </summary>
        private void OnOverflow(OverflowEventArgs e)
        {
            EventHandler<OverflowEventArgs> handler = this.Overflow;

            if (handler != null)
            {
                handler(this, e);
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
