/*
 * Formats dates and times as fixed 24-hour strings with the year first, with nullable overloads
 * that forward to the non-nullable ones. It also compares two DateTimes by whole second or whole
 * hour.
 */
using System;

namespace Veltelio.Util
{
    /// <summary>
    /// All formats use Translation.VeltelioCulture and the 24-hour clock.
    /// </summary>
    public static class MilitaryDateTimeExtensions
    {
        public static string ToMilitaryDateTime(this DateTime? dt, bool seconds = false)
        {
            // A null date gives an empty string here, whereas ToMilitaryDate gives null for null.
            return dt == null ? "" : dt.Value.ToMilitaryDateTime(seconds);
        }

        public static string ToIso8601(this DateTime dt)
        {
            // No offset or fraction is written and Kind is ignored. ToIso8601Utc only appends Z,
            // so its input must already be in UTC.
            return dt.ToString("yyyy-MM-ddTHH:mm:ss", Translation.VeltelioCulture);
        }

        public static string ToIso8601Utc(this DateTime dt)
        {
            return dt.ToIso8601() + "Z";
        }

        public static bool SameSecond(this DateTime dt, DateTime other)
        {
            // Compares truncated tick buckets, not the distance between times. 10:00:00.9 and
            // 10:00:01.0 differ although only 0.1 s apart, while 10:00:00.0 and 10:00:00.9 match.
            return dt.Ticks / TimeSpan.TicksPerSecond == other.Ticks / TimeSpan.TicksPerSecond;
        }

        public static bool SameHour(this DateTime dt, DateTime other)
        {
            return dt.Ticks / TimeSpan.TicksPerHour == other.Ticks / TimeSpan.TicksPerHour;
        }

        public static string ToMilitaryDateTime(this DateTime dt, bool seconds = false)
        {
            return dt.ToString(seconds ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm", Translation.VeltelioCulture);
        }

        public static string ToMilitaryDateTimeFileName(this DateTime dt, bool seconds = false)
        {
            // A dash and an underscore replace the colon and the space so the text fits in file
            // names: 14:30 becomes 14-30.
            return dt.ToString(seconds ? "yyyy-MM-dd_HH-mm-ss" : "yyyy-MM-dd_HH-mm", Translation.VeltelioCulture);
        }

        public static string ToMilitaryTime(this DateTime? dt, bool seconds = false)
        {
            return dt == null ? "" : dt.Value.ToMilitaryTime(seconds);
        }

        public static string ToMilitaryTime(this DateTime dt, bool seconds = false)
        {
            return dt.ToString(seconds ? "HH:mm:ss" : "HH:mm", Translation.VeltelioCulture);
        }

        public static string ToMilitaryDate(this DateTime? dt)
        {
            return dt?.ToMilitaryDate();
        }

        public static string ToMilitaryDate(this DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd", Translation.VeltelioCulture);
        }
    }
}
