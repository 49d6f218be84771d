/*
 * WPF validation rule that passes null or empty input, fails text that DateTime.TryParse cannot
 * read with the current culture, and fails any parsed date later than the present moment.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace DravaLio.WinPos.ValidationRule
{
    public class BirthdayValidationRule : System.Windows.Controls.ValidationRule
    {
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return ValidationResult.ValidResult;
            }

            if (!DateTime.TryParse(value.ToString(), out var birthday))
            {
                return new ValidationResult(false, "生日格式无效,格式 0000 00 00.");
            }

            // DateTime.Now includes the time of day, so today's date, which parses as midnight,
            // still passes.
            if (birthday > DateTime.Now)
            {
                return new ValidationResult(false, "生日无效,出生日期不得超过当天.");
            }


            return ValidationResult.ValidResult;
        }
    }
}
