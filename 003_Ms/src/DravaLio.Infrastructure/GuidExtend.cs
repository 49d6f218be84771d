/*
 * Formats a Guid as 32 lowercase hex digits without hyphens or braces.
 */
using System;

namespace DravaLio
{
    public static class GuidExtend
    {
        /// <summary>
        /// 32位无连字符字符串
        /// </summary>
        public static string NStr(this Guid guid)
        {
            return guid.ToString("N");
        }
    }
}
