using System;
using System.Collections.Generic;

namespace Veltelio.Util
{
    public static class MilitaryDateTimeExtensions
    {
        /// <summary>
        /// A null date gives an empty string, unlike ToMilitaryDate which returns null.
        /// </summary>
        public static string ToMilitaryDateTime(this DateTime? dt, bool seconds = false)
        {
            return dt.HasValue ? ToMilitaryDateTime(dt.Value, seconds) : "";
        }

        /// <summary>
        /// Only call this method for Veltelio representation to UTC; otherwise, use the C# built-in method.
        ///
        /// What happens is this: a time such as 1200 corresponds to noon Veltelio-time. However, Veltelio's understanding
        /// of *which* timezone does not match a C# DateTime, so this method compensates.
        /// 
        /// This method also assumes there is no timezone information such as K and Z; in this way it assumes its being
        /// used when it shouldn't should be.
        ///
        /// Returns in form of 2013-09-12T19:20:30
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string ToIso8601(this DateTime dt) { return dt.ToString("yyyy-MM-ddTHH:mm:ss", Translation.VeltelioCulture); }

        /// <summary>
        /// Only call this method for Veltelio representation to UTC; otherwise, use the C# built-in method.
        ///
        /// See the method above for more details. This method assigns the Z on the end.
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string ToIso8601Utc(this DateTime dt) { return dt.ToIso8601() + "Z"; }

        /// <summary>
        /// 10000000 ticks is one second, so both values are truncated to whole seconds before
        /// comparing; the DateTime kind is ignored.
        /// </summary>
        public static bool SameSecond(this DateTime dt, DateTime other) { return dt.Ticks / 10000000 == other.Ticks / 10000000; }

        /// <summary>
        /// Compares the hour portion of this DateTime to the specified other instance. Returns true if they are the same.
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="other"></param>
        /// <returns></returns>
        public static bool SameHour(this DateTime dt, DateTime other)
        {
            var ticksInHour = TimeSpan.TicksPerHour;
            // Whole hours since year 1 are compared, so the same hour on different days is not
            // equal.
            return dt.Ticks/ticksInHour == other.Ticks/ticksInHour;
        }

        public static string ToMilitaryDateTime(this DateTime dt, bool seconds = false)
        {
            // The fixed culture keeps separators and digits independent of the machine culture.
            return dt.ToString(seconds ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm", Translation.VeltelioCulture);
        }

        public static string ToMilitaryDateTimeFileName(this DateTime dt, bool seconds = false)
        {
            // Dashes and an underscore replace spaces and colons so the result can be used in a
            // file name.
            return dt.ToString(seconds ? "yyyy-MM-dd_HH-mm-ss" : "yyyy-MM-dd_HH-mm", Translation.VeltelioCulture);
        }

        public static string ToMilitaryTime(this DateTime? dt, bool seconds = false)
        {
            return dt.HasValue ? ToMilitaryTime(dt.Value, seconds) : "";
        }

        public static string ToMilitaryTime(this DateTime dt, bool seconds = false) { return dt.ToString(seconds ? "HH:mm:ss" : "HH:mm", Translation.VeltelioCulture); }

        public static string ToMilitaryDate(this DateTime? dt)
        {
            // A null date returns null here, not an empty string.
            return dt.HasValue ? ToMilitaryDate(dt.GetValueOrDefault()) : null;
        }
        
        public static string ToMilitaryDate(this DateTime dt) { return dt.ToString("yyyy-MM-dd", Translation.VeltelioCulture); }
    }
}
