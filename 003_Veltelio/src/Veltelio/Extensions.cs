/*
 * Extension helpers that parse and format numbers with the invariant culture, so results don't
 * depend on the machine's locale. They also convert a DateTime to Unix milliseconds and look up
 * the first matching key among several. The nullable converters wrap the TryParse helpers and turn
 * a failed parse into null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Veltelio
{
    public static class Extensions
    {
        private static readonly CultureInfo InvariantCultureInfo = CultureInfo.InvariantCulture;

        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static bool TryParseInvariantInt(this string s, out int result)
        {
            // NumberStyles.Integer allows surrounding whitespace and a leading sign but no
            // thousands separators; a null or non-numeric string returns false with result 0.
            return int.TryParse(s, NumberStyles.Integer, InvariantCultureInfo, out result);
        }

        public static bool TryParseInvariantFloat(this string s, out float result)
        {
            // NumberStyles.Float accepts a '.' decimal point and exponents but no thousands
            // separators, so "1.5" parses while "1,5" fails.
            return float.TryParse(s, NumberStyles.Float, InvariantCultureInfo, out result);
        }

        public static bool TryParseInvariantDouble(this string s, out double result)
        {
            return double.TryParse(s, NumberStyles.Float, InvariantCultureInfo, out result);
        }

        public static string ToInvariantString(this int i)
        {
            return i.ToString(InvariantCultureInfo);
        }

        public static int? ToNullInt(this string s)
        {
            return TryParseInvariantInt(s, out int result) ? result : (int?)null;
        }

        public static float? ToNullFloat(this string s)
        {
            return TryParseInvariantFloat(s, out float result) ? result : (float?)null;
        }

        public static long ToJavaScriptDateTime(this DateTime dateTime)
        {
            // A Local or Unspecified kind is treated as local time before conversion, and the cast
            // truncates toward zero: one second after the epoch gives 1000, and 1.9 ms gives 1.
            return (long)dateTime.ToUniversalTime().Subtract(UnixEpoch).TotalMilliseconds;
        }

        public static bool TryGetValue<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, IEnumerable<TKey> keys, out TValue value)
        {
            // Keys are tried in order and the first one found wins, even if later keys are also
            // present; an empty key sequence returns false with the default value.
            foreach (var key in keys)
            {
                if (dictionary.TryGetValue(key, out value))
                {
                    return true;
                }
            }

            value = default;
            return false;
        }
    }
}
