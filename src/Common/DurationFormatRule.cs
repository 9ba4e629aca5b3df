using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace WelvaZa.EnviroCom.Common
{
    public class DurationFormatRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            bool isValid = false;
            if (value != null)
            {
                string text = value.ToString().Trim();
                var regex = new Regex("^([0-9]+):[0-5][0-9]$");
                isValid = regex.IsMatch(text);
            }
            return new ValidationResult(isValid, null);
        }
    }
}
