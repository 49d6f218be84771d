/*
 * Attribute for fields, such as enum members, that carries one or two display strings read by
 * StatusEnumDisplayValueConverter.
 */
using System;

namespace DravaLio.WinPos.Model.Enum
{
    /// <summary>
    /// 枚举值在界面上显示的文字
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StatusEnumDisplayValueAttribute : Attribute
    {
        public StatusEnumDisplayValueAttribute(string displayValue)
        {
            DisplayValue = displayValue;
        }

        /// <summary>
        /// Chains to the one-argument constructor; when that constructor is used alone,
        /// DisplayValue2 stays null.
        /// </summary>
        public StatusEnumDisplayValueAttribute(string displayValue, string displayValue2) : this(displayValue)
        {
            DisplayValue2 = displayValue2;
        }

        /// <summary>
        /// 显示文字
        /// </summary>
        public string DisplayValue { get; }

        /// <summary>
        /// 第二显示文字
        /// </summary>
        public string DisplayValue2 { get; }
    }
}
