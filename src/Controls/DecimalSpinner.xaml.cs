using System;
using System.Windows;
using System.Windows.Controls;

namespace WelvaZa.EnviroCom.Controls
{
    /// <summary>
    /// Interaction logic for DecimalSpinner.xaml
    /// </summary>
    public partial class DecimalSpinner : UserControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(decimal?), typeof(DecimalSpinner), new FrameworkPropertyMetadata((decimal?)0));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(decimal?), typeof(DecimalSpinner), new FrameworkPropertyMetadata((decimal?)1));
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(decimal?), typeof(DecimalSpinner), new FrameworkPropertyMetadata((decimal?)100));

        public static readonly DependencyProperty IncrementProperty =
            DependencyProperty.Register("Increment", typeof(decimal?), typeof(DecimalSpinner), new FrameworkPropertyMetadata((decimal?)1));

        public static readonly DependencyProperty FormatStringProperty =
            DependencyProperty.Register("FormatString", typeof(string), typeof(DecimalSpinner), new FrameworkPropertyMetadata("F0"));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(DecimalSpinner), new FrameworkPropertyMetadata(true));

        public decimal? Value
        {
            get
            {
                return (decimal?)GetValue(ValueProperty);
            }
            set
            {
                var oldValue = (decimal?)GetValue(ValueProperty);
                SetValue(ValueProperty, value);
                OnValueChanged(new ValueChangedEventArgs(oldValue, value));
            }
        }

        public decimal? Minimum
        {
            get
            {
                return (decimal?)GetValue(MinimumProperty);
            }
            set
            {
                SetValue(MinimumProperty, value);
            }
        }

        public decimal? Maximum
        {
            get
            {
                return (decimal?) GetValue(MaximumProperty);
            }
            set
            {
                SetValue(MaximumProperty, value);
            }
        }

        public decimal? Increment
        {
            get
            {
                return (decimal?)GetValue(IncrementProperty);
            }
            set
            {
                SetValue(IncrementProperty, value);
            }
        }

        public string FormatString
        {
            get
            {
                return (string)GetValue(FormatStringProperty);
            }
            set
            {
                SetValue(FormatStringProperty, value);
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return (bool)GetValue(IsReadOnlyProperty);
            }
            set
            {
                SetValue(IsReadOnlyProperty, value);
            }
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;
        public event EventHandler<EventArgs> UpClicked;
        public event EventHandler<EventArgs> DownClicked;

        public DecimalSpinner()
        {
            InitializeComponent();

            this.DataContext = this;
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            decimal newval = Value ?? 0;
            if (Maximum == null || newval < Maximum.Value)
            {
                newval++;
                Value = newval;
            }
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            decimal newval = Value ?? 0;
            if (Minimum == null || newval > Minimum.Value)
            {
                newval--;
                Value = newval;
            }
        }

        protected virtual void OnValueChanged(ValueChangedEventArgs e)
        {
            EventHandler<ValueChangedEventArgs> handler = ValueChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnUpClicked()
        {
            EventHandler<EventArgs> handler = UpClicked;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected virtual void OnDownClicked()
        {
            EventHandler<EventArgs> handler = DownClicked;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public class ValueChangedEventArgs : EventArgs
        {
            public decimal? OldValue { get; set; }

            public decimal? NewValue { get; set; }

            public ValueChangedEventArgs()
            {

            }

            public ValueChangedEventArgs(decimal? oldValue, decimal? newValue)
            {
                OldValue = oldValue;
                NewValue = newValue;
            }
        }
    }
}
