/*
 * WPF validation rule that passes null or empty input and otherwise requires the text to be
 * exactly eleven digits beginning with 1.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace DravaLio.WinPos.ValidationRule
{
    public class PhoneNumberValidationRule : System.Windows.Controls.ValidationRule
    {
        /// <inheritdoc />
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return ValidationResult.ValidResult;
            }

            var phone = value.ToString();

            // The ^ and $ anchors force the whole string to match, so 10000000000 passes while
            // twelve digits, spaces or a leading plus fail.
            var reg = new Regex("^1\\d{10}$");

            if (!reg.IsMatch(phone))
            {
                return new ValidationResult(false, "手机号码是1开头的11位数字.");
            }

            return ValidationResult.ValidResult;
        }
    }
}
