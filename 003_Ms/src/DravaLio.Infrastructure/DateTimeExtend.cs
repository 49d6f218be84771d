/*
 * Adds a Unix-millisecond conversion to DateTime.
 */
using System;

namespace DravaLio
{
    public static class DateTimeExtend
    {
        /// <summary>
        /// Unix毫秒时间戳
        /// </summary>
        public static long TimeStamp(this DateTime dateTime)
        {
            // Non-UTC values are converted to UTC first; the cast drops sub-millisecond fractions.
            return (long)(dateTime.ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds;
        }
    }
}
