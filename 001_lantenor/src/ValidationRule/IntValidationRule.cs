/*
 * WPF validation rule that lets null or empty input through and fails text that int.TryParse
 * rejects; the sign is not checked, so zero and negative whole numbers pass.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DravaLio.WinPos.ValidationRule
{
    public class IntValidationRule : System.Windows.Controls.ValidationRule
    {
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return ValidationResult.ValidResult;
            }

            if (!int.TryParse(value.ToString(), out _))
            {
                return new ValidationResult(false, "该项为正整数.");
            }

            return ValidationResult.ValidResult;
        }
    }
}
