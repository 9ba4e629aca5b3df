// Stand-in for Xceed.Wpf.Toolkit.DateTimePicker (Extended.Wpf.Toolkit, not served by the package
// registry): a text box that edits a date and time as text.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(DateTime?), typeof(DateTimePicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private bool _updatingText;

        /// <summary>
        /// Set while the value is set from typed text, so that the text is left as typed.
        /// </summary>
        private bool _typing;

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateTimePicker picker = (DateTimePicker)d;
            if (!picker._typing)
                picker.UpdateText();
        }

        private void UpdateText()
        {
            _updatingText = true;
            Text = Value == null ? "" : Value.Value.ToString("g", CultureInfo.CurrentCulture);
            _updatingText = false;
        }

        /// <summary>
        /// Text that parses as a date sets the value; empty text clears it. The text stays as typed
        /// until the box loses focus.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_updatingText)
                return;

            DateTime parsed;
            _typing = true;
            if (string.IsNullOrWhiteSpace(Text))
                Value = null;
            else if (DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed))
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
    }
}
