/*
 * Parses strings and formats ints with the invariant culture, so results do not change with the
 * machine's regional settings. It also turns a DateTime into milliseconds since the Unix epoch and
 * looks up the first matching key out of several. The nullable variants wrap the TryParse helpers
 * and give null on failure instead of a bool.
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

        public static bool TryParseInvariantInt(this string s, out int result) =>
            int.TryParse(s, NumberStyles.Integer, InvariantCultureInfo, out result);

        public static bool TryParseInvariantFloat(this string s, out float result) =>
            float.TryParse(s, NumberStyles.Float, InvariantCultureInfo, out result);

        public static bool TryParseInvariantDouble(this string s, out double result) =>
            double.TryParse(s, NumberStyles.Float, InvariantCultureInfo, out result);

        public static string ToInvariantString(this int i) => i.ToString(InvariantCultureInfo);

        /// <summary>
        /// This is suitable for translating from integrations (Such as XMPP)
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        public static float? ToNullFloat(this string s) => !TryParseInvariantFloat(s, out var f) ? null : (float?)f;

        /// <summary>
        /// The value is converted to UTC first, so a local time and a UTC time for the same instant
        /// give the same number, and an Unspecified kind is treated as local. The cast drops
        /// fractional milliseconds. For example, 1970-01-01 00:00:01 UTC gives 1000.
        /// </summary>
        public static long ToJavaScriptDateTime(this DateTime dateTime) =>
            (long)dateTime.ToUniversalTime().Subtract(UnixEpoch).TotalMilliseconds;

        // ReSharper disable once UnusedMember.Global
        public static int? ToNullInt(this string s) => !TryParseInvariantInt(s, out var i) ? null : (int?)i;

        // ReSharper disable once UnusedMember.Global
        public static bool TryGetValue<TKey, TValue>(
            this IReadOnlyDictionary<TKey, TValue> dictionary,
            IEnumerable<TKey> keys,
            out TValue value)
        {
            // Keys are tried in order and the first one found wins, so later keys are never looked
            // up. An empty key sequence falls through to false.
            foreach(var key in keys)
            {
                if(dictionary.TryGetValue(key, out value))
                {
                    return true;
                }
            }

            // An out parameter must be assigned on every path, so when no key matches it is reset
            // to default.
            value = default;
            return false;
        }
    }
}
