/*
 * One-way converter that finds the enum member's field by reflection and returns the text from its
 * attribute.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace DravaLio.WinPos.Model.Enum
{
    /// <summary>
    /// 把枚举值转成它的StatusEnumDisplayValue文字; ConverterParameter=2 时取第二显示文字
    /// </summary>
    [ValueConversion(typeof(System.Enum), typeof(string))]
    public class StatusEnumDisplayValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is System.Enum)) return value;
            // An undefined number or a flags combination has no field of that name, so its plain
            // ToString is returned.
            var attribute = value.GetType().GetField(value.ToString())?.GetCustomAttribute<StatusEnumDisplayValueAttribute>();
            if (attribute == null) return value.ToString();
            // A parameter of "2" or the integer 2 both match through ToString; when no second text
            // was given, this returns null.
            return "2".Equals(parameter?.ToString()) ? attribute.DisplayValue2 : attribute.DisplayValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
