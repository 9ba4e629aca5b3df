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

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateTimePicker picker = (DateTimePicker)d;
            picker._updatingText = true;
            picker.Text = picker.Value == null ? "" : picker.Value.Value.ToString("g", CultureInfo.CurrentCulture);
            picker._updatingText = false;
        }

        /// <summary>
        /// Text that parses as a date sets the value; empty text clears it.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_updatingText)
                return;

            DateTime parsed;
            if (string.IsNullOrWhiteSpace(Text))
                Value = null;
            else if (DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed))
                Value = parsed;
        }
    }
}
