/*
 * WPF validation rule that rejects a bound value with "This field is required." when it is null or
 * its string form is empty, and accepts anything else.
 */
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class RequiredValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var validationResult = new ValidationResult(true, null);
            // Null becomes an empty string, so the ToString call below cannot throw and null fails
            // as missing.
            if (value == null)
                value = string.Empty;
            // Only length is checked, so a value of just spaces passes.
            if(value.ToString().Length <= 0)
                validationResult = new ValidationResult(false, "This field is required.");
            return validationResult;
        }
    }
}
