/*
 * Helpers that pick the later of two nullable dates and that turn a Unix millisecond count into a
 * UTC DateTime.
 */
using System;

namespace Veltelio.Util
{
    public static class DateTimeHelpers
    {
        /// <summary>
        /// Returns the later date when both have values, otherwise whichever one is set. It returns
        /// null only when both are null.
        /// </summary>
        public static DateTime? Max(DateTime? date1, DateTime? date2)
        {
            if (date1.HasValue && date2.HasValue)
            {
                if (date1 >= date2) 
                {
                    return date1;
                }
                else
                {
                    return date2;
                }
            }

            if (date1.HasValue)
            {
                return date1;
            }

            return date2;
        }

        public static DateTime FromUnixTimeMilliseconds(long jsonTimeMs)
        {
            var origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // One millisecond is 10,000 ticks, so 1,500 ms gives the origin plus 15,000,000 ticks,
            // which is 1.5 s after midnight UTC. Ticks outside DateTime's range make the
            // constructor throw.
            return new DateTime(jsonTimeMs * 10000 + origin.Ticks, DateTimeKind.Utc);
        }
    }
}
