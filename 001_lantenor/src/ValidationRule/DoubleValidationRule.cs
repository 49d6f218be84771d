/*
 * WPF validation rule for decimal entry. Empty input passes; other input must parse as a number
 * with at most two decimal places and be at least MinValue.
 */
using System.Globalization;
using System.Windows.Controls;
using DravaLio.Infrastructure.Func.Extensions;

namespace DravaLio.WinPos.ValidationRule
{
    public class DoubleValidationRule : System.Windows.Controls.ValidationRule
    {
        public double MinValue { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Empty input is valid, so pair this rule with RequiredValidationRule when a value is
            // mandatory.
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return ValidationResult.ValidResult;
            }

            string strInput = value.ToString();
            if (!double.TryParse(strInput, out var v))
            {
                return new ValidationResult(false, "请输入合法的数字");
            }

            if (strInput == "." && strInput.ContainsIgnoreCase("."))
            {
                return new ValidationResult(false, "数字无效,请勿重复输入小数点");
            }

            if (strInput.ContainsIgnoreCase("."))
            {
                // The substring starts at the dot, so "1.23" gives ".23" (3 chars, accepted) and
                // "1.234" gives ".234" (4 chars, rejected).
                if (strInput.Substring(strInput.IndexOf(".", System.StringComparison.Ordinal)).Length > 3)
                {
                    return new ValidationResult(false, "小数位数不得超过2");
                }
            }

            // MinValue defaults to 0, so "-1" fails unless a lower minimum is set.
            return v < MinValue ? new ValidationResult(false, $"该项最小为{MinValue}") : ValidationResult.ValidResult;
        }
    }
}
