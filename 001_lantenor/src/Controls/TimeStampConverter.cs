/*
 * One-way binding converter that turns a millisecond timestamp into display text; ConvertBack
 * always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DravaLio.Infrastructure.Func.Extensions;

namespace DravaLio.WinPos.Controls
{
    /// <summary>
    /// 把毫秒时间戳转成时间文字(同小票:UTC加8小时)
    /// </summary>
    [ValueConversion(typeof(long), typeof(string))]
    public class TimeStampConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed long matches; an int, a string or null is returned unchanged.
            if (!(value is long timeStamp)) return value;
            // The 8-hour shift is fixed, so the text ignores the machine's time zone setting.
            return timeStamp.ToDateTime().AddHours(8).ToString("yyyy-MM-dd HH:mm:ss");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
