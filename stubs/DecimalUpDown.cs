// Stand-in for Xceed.Wpf.Toolkit.DecimalUpDown (Extended.Wpf.Toolkit, not served by the package
// registry): a text box that edits a decimal value kept within Minimum and Maximum.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public class DecimalUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(decimal?), typeof(DecimalUpDown),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, OnCoerceValue));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(decimal?), typeof(DecimalUpDown), new FrameworkPropertyMetadata(null, OnLimitChanged));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(decimal?), typeof(DecimalUpDown), new FrameworkPropertyMetadata(null, OnLimitChanged));

        public static readonly DependencyProperty IncrementProperty =
            DependencyProperty.Register("Increment", typeof(decimal?), typeof(DecimalUpDown), new FrameworkPropertyMetadata((decimal?)1m));

        public static readonly DependencyProperty FormatStringProperty =
            DependencyProperty.Register("FormatString", typeof(string), typeof(DecimalUpDown), new FrameworkPropertyMetadata(null, OnFormatChanged));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(DecimalUpDown));

        /// <summary>
        /// Set while the text is written from the value, so that the write is not parsed back.
        /// </summary>
        private bool _updatingText;

        /// <summary>
        /// Set while the value is set from typed text, so that the text is left as typed.
        /// </summary>
        private bool _typing;

        public decimal? Value
        {
            get { return (decimal?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public decimal? Minimum
        {
            get { return (decimal?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public decimal? Maximum
        {
            get { return (decimal?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public decimal? Increment
        {
            get { return (decimal?)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static object OnCoerceValue(DependencyObject d, object baseValue)
        {
            DecimalUpDown box = (DecimalUpDown)d;
            decimal? value = (decimal?)baseValue;
            if (value == null)
                return null;

            if (box.Minimum != null && value < box.Minimum)
                value = box.Minimum;
            if (box.Maximum != null && value > box.Maximum)
                value = box.Maximum;
            return value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DecimalUpDown box = (DecimalUpDown)d;
            if (!box._typing)
                box.UpdateText();
            box.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DecimalUpDown)d).UpdateText();
        }

        private void UpdateText()
        {
            _updatingText = true;
            Text = Value == null ? "" : Value.Value.ToString(FormatString, CultureInfo.CurrentCulture);
            _updatingText = false;
        }

        /// <summary>
        /// Typed text sets the value as soon as it parses; empty text clears it. The text stays as
        /// typed until the box loses focus.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_updatingText)
                return;

            decimal parsed;
            _typing = true;
            if (string.IsNullOrWhiteSpace(Text))
                Value = null;
            else if (decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out parsed))
                Value = parsed;
            _typing = false;
        }

        /// <summary>
        /// On leaving the box the text shows the value that was kept.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            UpdateText();
        }

        /// <summary>
        /// The arrow keys step the value by Increment.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (IsReadOnly || (e.Key != Key.Up && e.Key != Key.Down))
                return;

            decimal step = Increment ?? 1m;
            Value = (Value ?? 0m) + (e.Key == Key.Up ? step : -step);
            e.Handled = true;
        }
    }
}
