/*
 * String helpers for JSON, query strings, timestamps and receipt layout. The static constructor
 * registers the code-pages provider and caches the GB2312 encoding, which Utf8ToGb2312 and the
 * width helpers share; printed width is counted as GB2312 bytes, so a Chinese character takes two
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace DravaLio.Infrastructure.Func.Extensions
{
    public static class StringExtend
    {
        private static readonly Encoding Gb2312;

        static StringExtend()
        {
            // .NET Core knows GB2312 only after this registration; without it GetEncoding throws,
            // and because this runs in the static constructor every member of the class would then
            // fail.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Gb2312 = Encoding.GetEncoding("GB2312");
        }

        /// <summary>
        /// 把json字符串反序列化为对象
        /// </summary>
        public static T ToJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 拼成 key1=value1&amp;key2=value2 形式
        /// </summary>
        public static string ToUrl(this SortedDictionary<string, string> dictionary)
        {
            // SortedDictionary yields keys in ascending order, so the same pairs always give the
            // same string; values are escaped and null becomes empty, keys are not escaped.
            // Example: {b: "x y", a: null} gives a=&b=x%20y.
            return string.Join("&", dictionary.Select(m => m.Key + "=" + Uri.EscapeDataString(m.Value ?? string.Empty)));
        }

        /// <summary>
        /// 转为打印机使用的GB2312字节
        /// </summary>
        public static byte[] Utf8ToGb2312(this string text)
        {
            return Gb2312.GetBytes(text ?? string.Empty);
        }

        /// <summary>
        /// 右侧填充到打印宽度(汉字占两列)
        /// </summary>
        public static string FillRight(this string text, int width, char pad = ' ')
        {
            text = text ?? string.Empty;
            // Example: "菜" is 2 GB2312 bytes, so FillRight(5) appends 3 pads; text already as wide
            // as width or wider comes back unchanged, not cut.
            return text + new string(pad, Math.Max(0, width - PrintWidth(text)));
        }

        /// <summary>
        /// 左侧填充到打印宽度(汉字占两列)
        /// </summary>
        public static string FillLeft(this string text, int width, char pad)
        {
            text = text ?? string.Empty;
            return new string(pad, Math.Max(0, width - PrintWidth(text))) + text;
        }

        /// <summary>
        /// Unix毫秒时间戳转为时间(UTC,调用者自行加时区)
        /// </summary>
        public static DateTime ToDateTime(this long timeStamp)
        {
            // UnixEpoch has Kind Utc and AddMilliseconds keeps it, so the result is marked UTC.
            return DateTime.UnixEpoch.AddMilliseconds(timeStamp);
        }

        public static bool ContainsIgnoreCase(this string text, string value)
        {
            // Null on either side gives false instead of throwing; an empty value gives true for
            // any non-null text.
            return text != null && value != null && text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static int PrintWidth(string text)
        {
            // Characters GB2312 cannot encode become one replacement byte each, so they count as
            // one column.
            return Gb2312.GetByteCount(text);
        }
    }
}
