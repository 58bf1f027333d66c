/*
 * Converts DateTime values to epoch counts, text formats and device commands, and converts between
 * UTC and Norwegian local time. The Norway zone and both epoch origins are resolved on first use
 * and cached in static fields. The zone is looked up by its Windows id, and by its IANA id if that
 * lookup throws. The UTC/Norway pair uses Kind as a marker: Norway results are tagged Local, UTC
 * results are tagged Utc, and converting a value that already has the target kind throws.
 */
using System;
using System.Globalization;

namespace Veltelio.Util
{
    public static class DateTimeExtensions
    {
        private static TimeZoneInfo _norway;

        public static TimeZoneInfo Norway
        {
            get
            {
                // The lookup runs only on first use. Later calls return the cached zone.
                if (_norway == null)
                {
                    try
                    {
                        _norway = TimeZoneInfo.FindSystemTimeZoneById("Central European Standard Time");
                    }
                    catch
                    {
                        _norway = TimeZoneInfo.FindSystemTimeZoneById("Europe/Oslo");
                    }
                }

                return _norway;
            }
        }

        private static DateTime? _origin1980;
        /// <summary>
        /// DateTime.Parse gives an Unspecified midnight, so subtracting it from any DateTime
        /// compares raw ticks whatever the Kind of the argument.
        /// </summary>
        public static DateTime Origin1980 => _origin1980 ??= DateTime.Parse("1980-01-01"); 

        private static DateTime? _origin1970;
        public static DateTime Origin1970 => _origin1970 ??= DateTime.Parse("1970-01-01");

        public static double ToSecondsFrom1980(this DateTime dt)
        {
            // Floors to whole seconds: 1.9 seconds past the origin gives 1.
            return Math.Floor((dt - Origin1980).TotalSeconds);
        }

        public static double ToMilliSecondsFrom1970(this DateTime dt)
        {
            // Floors to whole milliseconds: 1.5 ms past the origin gives 1.
            return Math.Floor((dt - Origin1970).TotalSeconds * 1000);
        }

        public static string[] ToVeltelioSetTimeCommands(this DateTime dt)
        {
            // For 14:30:05 the text begins "clock 05 30 14 ", followed by day, month and year. The
            // trailing space separates the weekday digit appended below, where 0 is Sunday and 6
            // is Saturday.
            var dtValue = "clock " + dt.ToString("ss mm HH dd MM yyyy ");
            switch (dt.DayOfWeek)
            {
                case DayOfWeek.Sunday: dtValue += "0"; break;
                case DayOfWeek.Monday: dtValue += "1"; break;
                case DayOfWeek.Tuesday: dtValue += "2"; break;
                case DayOfWeek.Wednesday: dtValue += "3"; break;
                case DayOfWeek.Thursday: dtValue += "4"; break;
                case DayOfWeek.Friday: dtValue += "5"; break;
                case DayOfWeek.Saturday: dtValue += "6"; break;
            }

            // The second command carries the Norway daylight-saving offset in minutes: 60 when dt
            // falls in summer time there, and 0 otherwise.
            var summertime = Norway.IsDaylightSavingTime(dt);

            var ret1 = dtValue;
            var ret2 = "dst " + (summertime ? 60 : 0);

            return new[] { ret1, ret2 };
        }

        public static DateTime StartOfDay(this DateTime theDate)
        {
            return theDate.Date;
        }

        public static DateTime StartOfYear(this DateTime dt)
        {
            return new DateTime(dt.Year, 1, 1);
        }

        public static int DayOfWeekMonToSun(this DateTime dt)
        {
            // Day zero of DateTime ticks falls on a Monday, so the whole-day count mod 7 gives 0
            // for Monday through 6 for Sunday.
            return (int) (dt.Ticks/TimeSpan.TicksPerDay % 7);
        }

        public static long ToJsonTime(this DateTime dt)
        {
            // Unlike ToMilliSecondsFrom1970, this rounds to the nearest millisecond, with ties
            // going to even because of Convert.ToInt64. It also ignores dt.Kind in the
            // subtraction.
            var start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return Convert.ToInt64((dt - start).TotalSeconds * 1000);
        }

        public static string ToSortableString(this DateTime dt)
        {
            // Gives 14 digits with the year first, so ordinal string order matches chronological
            // order. A time of 14:30:05 gives a string ending in 143005.
            return dt.ToString("yyyy-MM-dd-HH-mm-ss").Replace("-", "");
        }

        public static string ToESenseTimeStamp(this DateTime utcTimeStamp)
        {
            // Seconds since 1970 with three decimals, formatted with Translation.VeltelioCulture.
            return (utcTimeStamp - new DateTime(1970, 1, 1)).TotalSeconds.ToString("0.000", Translation.VeltelioCulture);
        }

        public static DateTime ToUtcFromNorwayLocal(this DateTime norwayLocalDateTime)
        {
            // Kind is cleared before converting because ConvertTime rejects a Local value whose
            // source zone isn't the local zone. The result is then tagged Utc.
            return norwayLocalDateTime.Kind switch
            {
                DateTimeKind.Unspecified or DateTimeKind.Local => DateTime.SpecifyKind(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(norwayLocalDateTime, DateTimeKind.Unspecified), Norway, TimeZoneInfo.Utc), DateTimeKind.Utc),
                DateTimeKind.Utc => throw new Exception("Attempt to cast UTC time to UTC"),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public static DateTime ToNorwayLocalTime(this DateTime utcDateTime)
        {
            // Unspecified input is treated as UTC. The Norway result is tagged Local as a marker,
            // even though the machine's own zone may differ.
            return utcDateTime.Kind switch
            {
                DateTimeKind.Unspecified => DateTime.SpecifyKind(TimeZoneInfo.ConvertTime(utcDateTime, TimeZoneInfo.Utc, Norway), DateTimeKind.Local),
                DateTimeKind.Utc => DateTime.SpecifyKind(TimeZoneInfo.ConvertTime(utcDateTime, TimeZoneInfo.Utc, Norway), DateTimeKind.Local),
                DateTimeKind.Local => throw new Exception("Attempt to cast Norway time to Norway"),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        ///     This presentation of the algorithm uses ISO week date rules only. A new week always starts on a Monday and the
        ///     first week of a year is the one that includes the first Thursday of that year
        /// </summary>
        public static int Iso8601WeekOfYear(this DateTime dateTime)
        {
            // Seriously cheat.  If its Monday, Tuesday or Wednesday, then it'll 
            // be the same week# as whatever Thursday, Friday or Saturday are,
            // and we always get those right
            var day = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(dateTime);
            if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
            {
                // The shifted day can fall in the next year. Example: a Monday on the 29th of
                // December becomes Thursday the 1st of January, giving week 1, as ISO requires.
                dateTime = dateTime.AddDays(3);
            }

            // Return the week of our adjusted day
            return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(dateTime, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }
    }
}
