/*
 * Provides WPF binding converters that map a bool to one of two values set on the converter. Typed
 * subclasses cover strings, brushes, visibility and arbitrary objects.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace WelvaZa.EnviroCom.Common {
    public class BoolToValueConverter<T> : IValueConverter {

        public T FalseValue { get; set; }
        public T TrueValue { get; set; }

        /// <summary>
        /// Null gives FalseValue; any other non-bool value throws InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value == null) {
                return FalseValue;
            }
            return (bool)value ? TrueValue : FalseValue;
        }

        /// <summary>
        /// Returns true only when the value equals TrueValue; anything else, null included, gives
        /// false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return value != null ? value.Equals(TrueValue) : false;
        }
    }

    public class BoolToStringConverter : BoolToValueConverter<string> {

    }

    public class BoolToBrushConverter : BoolToValueConverter<Brush> {

    }

    public class BoolToVisibilityConverter : BoolToValueConverter<Visibility> {
    }

    public class BoolToObjectConverter : BoolToValueConverter<object> {

    }

    public class SummaryGridBoolStyleConverter {
        
    }
}
