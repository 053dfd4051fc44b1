/*
 * Wraps DateTime formatting, parsing with a fallback value, and day arithmetic for callers that
 * pass dates around as strings.
 */
using System;
using System.Globalization;

namespace LicenseApi
{
    public static class CDateTimeHelper
    {
        // 转换为字符串
        public static string ToString(DateTime date, string format = "yyyy-MM-dd HH:mm:ss")
        {
            return date.ToString(format);
        }

        // 字符串转换为 DateTime
        public static bool TryParse(string dateStr, out DateTime date, string format = null)
        {
            // A null or blank format falls back to lenient parsing with the current culture;
            // otherwise the text must match the format exactly under the invariant culture.
            if (string.IsNullOrWhiteSpace(format))
            {
                return DateTime.TryParse(dateStr, out date);
            }
            else
            {
                return DateTime.TryParseExact(dateStr, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
            }
        }

        // 直接返回默认值
        public static DateTime ParseOrDefault(string dateStr, DateTime defaultValue, string format = null)
        {
            if (TryParse(dateStr, out var result, format))
                return result;
            return defaultValue;
        }

        // 按天添加时间
        public static DateTime AddDay(DateTime date, int day)
        {
            // A negative day moves the date backwards, and AddDays throws
            // ArgumentOutOfRangeException if the result falls outside the DateTime range.
            date = date.AddDays(day);
            return date;
        }
    }
}
