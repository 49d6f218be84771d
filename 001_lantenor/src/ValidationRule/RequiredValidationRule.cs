/*
 * WPF validation rule that fails null or empty input. Text of spaces alone passes, because only
 * IsNullOrEmpty is checked.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DravaLio.WinPos.ValidationRule
{
    public class RequiredValidationRule : System.Windows.Controls.ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return (value == null || string.IsNullOrEmpty(value.ToString())) ? new ValidationResult(false, "该项不得为空.") : ValidationResult.ValidResult;
        }
    }
}
