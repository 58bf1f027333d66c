/*
 * Extension helpers for strings, characters, numbers, TCP clients and a boolean flag. They cover
 * case-insensitive searching and slicing, quote-aware tokenizing, version comparison, parsing with
 * null fallbacks, and number formatting through Translation.VeltelioCulture. They also validate
 * and normalize phone numbers, serials, MAC addresses and space-separated CSS class lists.
 * Tokenize feeds the CSS class helpers, and the uppercase-only HexDigits table serves the hex,
 * serial and MAC routines, which uppercase their input before testing characters. The only mutable
 * shared state is the AddCssClass result cache, which is read and written under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Net.Sockets;
using System.Globalization;

using System.Text;
using System.Text.RegularExpressions;

using Newtonsoft.Json;

namespace Veltelio.Util
{
	public static class StringExtensions
	{
        /// <summary>
        /// Separators for numeric version components; '-' never occurs here in practice because
        /// VersionComparer has already split off the suffix at '-'.
        /// </summary>
        private static readonly char[] Splits = { '.', '-' };
        /// <summary>
        /// Holds uppercase letters only, so IsHexDigit('a') is false; callers that want to accept
        /// lowercase call ToUpperInvariant first.
        /// </summary>
        private static readonly char[] HexDigits = { '0','1','2','3','4','5','6','7','8','9','A','B','C','D','E','F' };
        /// <summary>
        /// Holds digits and uppercase ASCII letters only, so lowercase letters fail IsAlNum.
        /// </summary>
        private static readonly char[] AlNum = { '0','1','2','3','4','5','6','7','8','9','A','B','C','D','E','F','G','H','I','J','K','L','M','N','O','P','Q','R','S','T','U','V','W','X','Y','Z' };
        
        /// <summary>
        /// Deserializes the string as JSON into T with Json.NET; it parses, it does not serialize.
        /// </summary>
        public static T ToJson<T>(this string o)
        {
            return JsonConvert.DeserializeObject<T>(o);
        }

        /// <summary>
        /// Strict counterpart of ToNullGuid: unparsable input throws FormatException instead of
        /// yielding null.
        /// </summary>
        public static Guid ToGuid(this string str)
        {
            if (!Guid.TryParse(str, out var res))
            {
                throw new FormatException("Invalid GUID");
            }
            return res;
        }

        //Splits on spaces and keeps quoted substrings whole
        public static string[] Tokenize(this string str)
        {
            // Splitting on '"' puts unquoted text at even indexes and quoted text at odd ones, so
            // only even pieces are split on spaces. Example: a "b c" d splits into "a ", "b c", "
            // d" and yields a, b c, d.
            return str.Split('"')
                .Select((element, index) => index % 2 == 0
                    ? element.SplitNoEmpty(' ')
                    : new string[] { element })
                .SelectMany(element => element)
                .Select(v => v.Trim())
                .Where(v => v.Length > 0)
                .ToArray();
        }

        public static string NullIfWhiteSpace(this string str)
        {
            return string.IsNullOrWhiteSpace(str) ? null : str;
        }

        /// <summary>
        /// Replaces the zero-based word-th space-separated word, where a quoted run counts as part
        /// of its word. Example: set "my room" on with word 1 and replacement hall gives set hall
        /// on.
        /// </summary>
        public static string ReplaceQuotedWord(this string str, int word, string replacement)
        {
            if (word < 0) throw new IndexOutOfRangeException();
            int? begin = null, end = null;

            var chars = str.ToCharArray();
            
            for (var charPos = 0; charPos < chars.Length; charPos++)
            {
                // A word starts at a non-space character at position 0 or after a space. The
                // counter is decremented at each start, and begin is taken at the start seen while
                // it is 0.
                if (!begin.HasValue && chars[charPos] != ' ' && 
                    (charPos == 0 || chars[charPos - 1] == ' '))
                    if (word-- <= 0) 
                        begin = charPos;
                    
                // Jumps to the closing quote, or to the last character if there is none, so spaces
                // inside quotes neither start nor end a word.
                if (chars[charPos] == '"')
                    while (charPos < chars.Length - 1 && chars[++charPos] != '"')
                    {}

                // The first space after the chosen word's start ends it. If none follows, end
                // stays null and the word runs to the end of the string.
                if (begin.HasValue && chars[charPos] == ' ')
                {
                    end = charPos;
                    break;
                }
            }

            // Also reached when word is at least the number of words, such as any word in an empty
            // or all-space string.
            if (!begin.HasValue) 
                throw new IndexOutOfRangeException();

            // Quotes are stripped from the replacement, and it is requoted only if it holds a
            // space, so it stays one word for Tokenize.
            replacement = replacement.Replace("\"", "");
            var escape = replacement.Contains(" ") ? "\"" : "";
            return str.Substring(0, begin.Value)
                   + (replacement.Contains(" ") ? escape + replacement + escape : replacement)
                   + str.Substring(end ?? str.Length);
        }

        public static string CamelSpace(this string str)
        {
            // Prefixes every uppercase character with a space, including the first. Example:
            // MyRoom becomes " MyRoom" with a space before each capital, giving " My Room".
            return str.ToCharArray().Aggregate("", (current, c) => current + (char.IsUpper(c) ? " " + c.ToString() : c.ToString()));
        }

        public static bool OrdStartsWith(this string haystack, string needle)
        {
            return haystack.StartsWith(needle, StringComparison.OrdinalIgnoreCase);
        }

        public static bool OrdEndsWith(this string haystack, string needle)
        {
            return haystack.EndsWith(needle, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the text from the match onward, or an empty string if there is no match.
        /// Example: key=value with = gives =value.
        /// </summary>
        public static string OrdFromFirstIndexOf(this string haystack, string needle, int startIndex = 0)
        {
            var idx = OrdIndexOf(haystack, needle, startIndex);
            return idx < 0 ? string.Empty : haystack.Substring(idx);
        }

        /// <summary>
        /// Like OrdFromFirstIndexOf but starts just past the match. Example: key=value with = gives
        /// value.
        /// </summary>
        public static string OrdFromFirstIndexEndOf(this string haystack, string needle, int startIndex = 0)
        {
            var idx = OrdIndexEndOf(haystack, needle, startIndex);
            return idx < 0 ? string.Empty : haystack.Substring(idx);
        }

        /// <summary>
        /// A negative startIndex, the default, searches backwards from the end of the string. See
        /// OrdLastIndexOf.
        /// </summary>
        public static string OrdFromLastIndexOf(this string haystack, string needle, int startIndex = -1)
        {
            var idx = OrdLastIndexOf(haystack, needle, startIndex);
            return idx < 0 ? string.Empty : haystack.Substring(idx);
        }

        public static string OrdFromLastIndexEndOf(this string haystack, string needle, int startIndex = -1)
        {
            var idx = OrdLastIndexEndOf(haystack, needle, startIndex);
            return idx < 0 ? string.Empty : haystack.Substring(idx);
        }

        /// <summary>
        /// Returns the text before the match. When there is no match it returns an empty string,
        /// not the whole input. Example: key=value gives key.
        /// </summary>
        public static string OrdToFirstIndexOf(this string haystack, string needle, int startIndex = 0)
        {
            var idx = haystack.OrdIndexOf(needle, startIndex);
            return idx < 0 ? string.Empty : haystack.Substring(0, idx);
        }

        public static string OrdToLastIndexOf(this string haystack, string needle, int startIndex = -1)
        {
            var idx = haystack.OrdLastIndexOf(needle, startIndex);
            return idx < 0 ? string.Empty : haystack.Substring(0, idx);
        }

        public static string OrdToLastIndexEndOf(this string haystack, string needle, int startIndex = -1)
        {
            var idx = haystack.OrdLastIndexEndOf(needle, startIndex);
            return idx < 0 ? string.Empty : haystack.Substring(0, idx);
        }

        public static int OrdIndexOf(this string haystack, string needle, int startIndex = 0)
        {
            return haystack.IndexOf(needle, startIndex, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Position just after the first match, or the negative miss value unchanged. Example: abc
        /// with b gives 2.
        /// </summary>
        public static int OrdIndexEndOf(this string haystack, string needle, int startIndex = 0)
        {
            var idx = OrdIndexOf(haystack, needle, startIndex);
            return idx < 0 ? idx : idx + needle.Length;
        }

        public static int OrdLastIndexOf(this string haystack, string needle, int startIndex = -1)
        {
            // A negative startIndex is replaced with the string length, so the search covers the
            // whole string.
            return haystack.LastIndexOf(needle, startIndex >= 0 ? startIndex : haystack.Length, StringComparison.OrdinalIgnoreCase);
        }

        public static int OrdLastIndexEndOf(this string haystack, string needle, int startIndex = -1)
        {
            var idx = OrdLastIndexOf(haystack, needle, startIndex);
            return idx < 0 ? idx : idx + needle.Length;
        }

        public static bool OrdContains(this string haystack, string needle)
        {
            return haystack.Contains(needle, StringComparison.OrdinalIgnoreCase);
        }

        public static string[] SplitNoEmpty(this string s, params char[] separator)
        {
            // Pieces are also trimmed, and pieces that are only whitespace are dropped. Example:
            // "a, ,b" split on ',' gives a and b.
            return s.Split(separator, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).Where(v => !string.IsNullOrWhiteSpace(v)).ToArray();
        }

        public static string[] SplitNoEmpty(this string s, params string[] separator)
        {
            return s.Split(separator, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).Where(v => !string.IsNullOrWhiteSpace(v)).ToArray();
        }

        /// <summary>
        /// Contains with a caller-chosen comparison, built on IndexOf.
        /// </summary>
        public static bool Contains(this string haystack, string needle, StringComparison comparisonType)
        {
            return haystack.IndexOf(needle, comparisonType) >= 0;
        }

        /// <summary>
        /// Equality test, not ordering: true only when the two strings compare equal, ignoring case
        /// ordinally.
        /// </summary>
        public static bool OrdCompare(this string x, string y)
        {
            return StringComparer.OrdinalIgnoreCase.Compare(x, y) == 0;
        }

        public static bool VersionIsGreaterThan(this string x, string y)
        {
            // VersionComparer returns a negative value when x is the larger, so < 0 means x is
            // greater than y.
            return VersionComparer(x, y) < 0;
        }

        /// <summary>
        /// Uses a reversed sign convention: -1 means x is greater, 1 means y is greater, 0 means
        /// equal. Null counts as "0". Text before the first '-' is the base, and text after it is
        /// the suffix.
        /// </summary>
        public static int VersionComparer(string x, string y)
        {
            var baseVersionX = ((x ?? "0").Split('-')).ToList();
            var baseVersionY = ((y ?? "0").Split('-')).ToList();

            List<int> sublevelX, sublevelY;

            // Differing bases are compared numerically part by part. Example: 1.2.10 vs 1.2.9
            // gives [1,2,10] vs [1,2,9], 10 > 9, so -1. A non-numeric part makes int.Parse throw
            // FormatException.
            if (baseVersionX[0] != baseVersionY[0])
            {
                sublevelX = baseVersionX[0].Split(Splits).Select(int.Parse).ToList();
                sublevelY = baseVersionY[0].Split(Splits).Select(int.Parse).ToList();
            }
            else
            {
                // Equal bases fall back to the integer after the first '-'. A missing or
                // non-numeric suffix counts as 0. Example: 1.2-3 vs 1.2-10 gives 1, so y is
                // greater.
                sublevelX = new List<int> { baseVersionX.ElementAtOrDefault(1).ToNullInt() ?? 0 };
                sublevelY = new List<int> { baseVersionY.ElementAtOrDefault(1).ToNullInt() ?? 0 };
            }

            var i = 0;
            for (; i < sublevelX.Count && i < sublevelY.Count; i++)
            {
                if (sublevelX[i] != sublevelY[i])
                {
                    return sublevelX[i] > sublevelY[i] ? -1 : 1;
                }
            }

            // When all shared parts are equal, the version with more parts is greater. Example:
            // 1.2 vs 1.2.0 gives 1, so 1.2.0 is greater.
            return i >= sublevelX.Count ? i >= sublevelY.Count ? 0 : 1 : -1;
        }

        public static string Append(this string str, string appendage)
        {
            return str + appendage;
        }

        public static string Bashify(this string str)
        {
            // Runs of CR/LF become one space first, then runs of spaces and tabs collapse to one.
            // Example: "a\r\n\tb" becomes "a \tb", then "a b".
            return Regex.Replace(Regex.Replace(str, "[\\n\\r]{1,}", " "), "[ \\t]{1,}", " ");
        }

        public static bool IsHexDigit(this char c)
        {
            return HexDigits.Contains(c);
        }

        public static bool IsAlNum(this char c)
        {
            return AlNum.Contains(c);
        }

        public static string NumberToHex(this string str)
        {
            try
            {
                // Parses a decimal unsigned number and pads it to 16 uppercase hex digits.
                // Example: 255 gives 00000000000000FF. Null, negative, overflowing or non-numeric
                // input returns null.
                return (ulong.Parse(str)).ToString("X16");
            }
            catch (Exception) { /* Catch all. Not useful anyway */ }
            return null;
        }

        public static string NumberToHexNoPadding(this string str)
        {
            try
            {
                // Same as NumberToHex without padding. Example: 255 gives FF.
                return (ulong.Parse(str)).ToString("X");
            }
            catch (Exception) { /* Catch all. Not useful anyway */ }
            return null;
        }

        public static int? ToNullInt(this string str)
        {
            return (int.TryParse(str, out var parsedVal) ? parsedVal : (int?)null);
        }

        public static Guid? ToNullGuid(this string str)
        {
            // Null, empty or unparsable input all give null, never an exception.
            return string.IsNullOrEmpty(str) ? (Guid?)null : (Guid.TryParse(str, out var guid) ? guid : (Guid?)null);
        }

        public static string EscapeForCsv(this string str, char separator)
        {
            // Quotes are escaped by doubling them, and the value is quoted only when it contains
            // the separator.
            var escaped = str.Replace("\"", "\"\"");
            // Example: a"b,c with ',' becomes "a""b,c". Without the separator, only the quote
            // doubling applies.
            return OrdContains(escaped, separator + "") ? '"' + escaped + '"' : escaped;
        }

        public static string StripHtml(this string str)
        {
            // The lazy pattern removes each <...> tag separately while keeping the text between
            // tags. Example: <b>hi</b> gives hi. The one-hour value is the regex match timeout.
            return Regex.Replace(str, "<.*?>", string.Empty, RegexOptions.Compiled, TimeSpan.FromHours(1));
        }

        public static bool IsValidGuid(this string str, bool allowEmpty)
        {
            // Guid.Empty parses but counts as valid only when allowEmpty is true. The overload
            // without the flag rejects it.
            return Guid.TryParse(str, out var guid) && (allowEmpty || !guid.Equals(Guid.Empty));
        }

        public static bool IsValidGuid(this string str)
        {
            return str.IsValidGuid(false);
        }

        /// <summary>
        /// Converts a string into a boolean where a "true"- or "yes"-string or any non-zero integer gives you an actual true boolean.
        /// </summary>
        public static bool ToBoolean(this string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return false;
            var lower = str.ToLowerInvariant();
            // Any nonzero value that fits in a long, negative included, is true. "0" falls through
            // and fails the word check, so it gives false.
            if (long.TryParse(str, out var intVal) && intVal != 0)
                return true;
            return lower.Equals("true") || lower.Equals("yes");
        }

        public static string InvToString(this bool value)
        {
            // Each InvToString overload formats with the shared invariant-based culture, so output
            // does not depend on the machine's locale.
            return value.ToString(Translation.VeltelioCulture);
        }
        
        public static string InvToString(this double value)
        {
            return value.ToString(Translation.VeltelioCulture);
        }
        
        public static string InvToString(this long value)
        {
            return value.ToString(Translation.VeltelioCulture);
        }

        public static string InvToString(this char value)
        {
            return value.ToString(Translation.VeltelioCulture);
        }

        public static string InvToString(this int value)
        {
            return value.ToString(Translation.VeltelioCulture);
        }

        public static string InvToString(this int? value)
        {
            // Null gives an empty string rather than null.
            return value?.ToString(Translation.VeltelioCulture) ?? "";
        }

        public static string InvToString(this float value)
        {
            return value.ToString(Translation.VeltelioCulture);
        }

        public static string InvToString(this decimal value)
        {
            return value.ToString(Translation.VeltelioCulture);
        }

        public static string InvToString(this short value)
        {
            return value.ToString(Translation.VeltelioCulture);
        }

        public static string InvToString(this ulong value)
        {
            return value.ToString(Translation.VeltelioCulture);
        }

        public static DateTime? ToDateTime(this string str, DateTime? origin)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return null;
            }
            // A leading u, in any case, is stripped. The offset becomes the gap in seconds between
            // ToNorwayLocalTime of the current UTC time and the current UTC time. The offset is
            // used only by the seconds branch below.
            var hasUtcCue = str.OrdStartsWith("u");
            var offset = 0d;
            if (hasUtcCue)
            {
                str = str.Substring(1);
                offset = (DateTime.UtcNow.ToNorwayLocalTime() - DateTime.UtcNow).TotalSeconds;
            }

            // With an origin, the text may be a non-negative count of seconds. The upper bound
            // keeps origin plus seconds below DateTime.MaxValue. Example: 90 gives origin plus 90
            // seconds, plus the offset when prefixed with u.
            if (origin.HasValue && long.TryParse(str, out long seconds) && seconds >= 0 && seconds < (long)(DateTime.MaxValue - origin.Value).TotalSeconds)
            {
                return origin.Value.AddSeconds(offset).AddSeconds(seconds);
            }
            try
            {
                // Otherwise only these exact layouts are accepted, read with the current culture.
                // Anything else gives null.
                return DateTime.ParseExact(str, new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyyMMdd HHmmss", "yyyyMMdd HHmm", "yyyyMMddTHHmmss", "yyyyMMddTHHmm", "yyyy-MM-dd" }, null, DateTimeStyles.None);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Check if a string contains any digits
        /// </summary>
        public static bool HasDigits(this string str)
        {
            // char.IsDigit also accepts non-ASCII Unicode decimal digits.
            return str.ToCharArray().Any(char.IsDigit);
        }

        /// <summary>
        /// Returns a ulong of all digits in a string
        /// </summary>
        public static ulong? GetDigits(this string str)
        {
            // Every digit in the string is concatenated and parsed as one number, so leading zeros
            // are lost. Example: a1b2c3 gives 123, and 007 gives 7. A string without digits gives
            // null.
            var digits = str.ToCharArray().Where(char.IsDigit).ToList();
            if (digits.Any())
            {
                return ulong.Parse(digits.Aggregate("", (current, d) => current + d.ToString()));
            }
            return null;
        }

        /// <summary>
        /// Returns a hex-string of all hex digits in a string
        /// </summary>
        public static string GetHexDigits(this string str)
        {
            // Input is uppercased before filtering, so lowercase hex is kept. Example: ab-12 gives
            // AB12. A string with no hex digits gives null.
            var digits = str.ToUpperInvariant().ToCharArray().Where(v=>IsHexDigit(v)).ToArray();
            if (digits.Any())
            {
                return digits.Aggregate("", (current, d) => current + d.ToString());
            }
            return null;
        }

        public static string Truncate(this string value, int maxLength, bool ellipses = false)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // Null and empty input are returned unchanged. The ellipsis is added after maxLength
            // characters, so the result can be up to maxLength + 3 long.
            return value.Length <= maxLength ? value : value.Substring(0, maxLength) + (ellipses ? "..." : string.Empty);
        }
        /// <summary>
        /// Returns null on null or unparsable text. The overload below substitutes a default.
        /// </summary>
        public static int? ToInt(this string text)
        {
            return int.TryParse(text, out var i) ? i : (int?)null;
        }

        public static int ToInt(this string text, int defaultValue)
        {
            return text.ToInt() ?? defaultValue;
        }

        public static long? ToLong(this string text)
        {
            return long.TryParse(text, out var i) ? i : (long?)null;
        }

        public static long ToLong(this string text, long defaultValue)
        {
            return text.ToLong() ?? defaultValue;
        }

        /// <summary>
        /// Replaces all instances of a string, using the given StringComparison
        /// </summary>
        /// <param name="oldValue">Value to filter out</param>
        /// <param name="newValue">Value to replace with</param>
        public static string Replace(this string str, string oldValue, string newValue, StringComparison comparison)
        {
            // Copies the text between matches into the builder, then the new value at each match.
            // Example: aXbxc with x, "-" and OrdinalIgnoreCase gives a-b-c.
            var sb = new StringBuilder();

            var previousIndex = 0;
            var index = str.IndexOf(oldValue, comparison);
            while (index != -1)
            {
                sb.Append(str.Substring(previousIndex, index - previousIndex));
                sb.Append(newValue);
                // Searching resumes after the whole match, so replaced text and overlapping
                // matches are not scanned again.
                index += oldValue.Length;

                previousIndex = index;
                index = str.IndexOf(oldValue, index, comparison);
            }
            // Appends the tail after the last match, or the whole string if nothing matched.
            sb.Append(str.Substring(previousIndex));
            return sb.ToString();
        }
    }

    public static class StringValidation
    {
        /// <summary>
        /// Length 17 is the colon-separated MAC form and 12 is the bare hex form. These bound the
        /// input lengths GetMacAddress accepts.
        /// </summary>
        private static readonly int MacLengthLong = "00:00:00:00:00:00".Length;
        private static readonly int MacLengthShort = "000000000000".Length;
        /// <summary>
        /// Memoizes AddCssClass results per (classes, added class) pair. Entries are never removed
        /// here, and all access goes through a lock on the dictionary itself.
        /// </summary>
        private static readonly Dictionary<Tuple<string, string>, string> AddCssClassCache = new Dictionary<Tuple<string, string>, string>();
        
        public static bool HasCssClass(this string str, string appendix)
        {
            // Exact, case-sensitive match against Tokenize output. A null class list has no
            // classes.
            return str != null && str.Tokenize().Any(s => s.Equals(appendix));
        }

        public static string AddCssClass(this string str, string appendix)
        {
            string cacheValue;
            // Null inputs are keyed as empty strings. They yield the same result as empty strings,
            // so sharing an entry is consistent.
            var key = new Tuple<string, string>(str ?? string.Empty, appendix ?? string.Empty);
            lock (AddCssClassCache)
            {
                if (AddCssClassCache.TryGetValue(key, out cacheValue))
                {
                    return cacheValue;
                }

                // The set removes duplicates, so btn btn plus active gives btn active, and adding
                // a class already present changes nothing.
                var hashSet = new HashSet<string>();

                if (str != null)
                {
                    foreach (var s in str.Tokenize())
                    {
                        hashSet.Add(s);
                    }
                }

                hashSet.Add(appendix);


                // Trim drops the trailing separator left when the added class is empty or null.
                cacheValue = string.Join(" ", hashSet).Trim();
                AddCssClassCache[key] = cacheValue;
            }

            return cacheValue;
        }

        public static string RemoveCssClass(this string str, string appendix)
        {
            // Rebuilding through a set also removes duplicate classes that remain. Example: a b a
            // with b removed gives a.
            var hashSet = new HashSet<string>();

            if (str != null)
            {
                foreach (var s in str.Tokenize())
                {
                    hashSet.Add(s);
                }
            }

            hashSet.Remove(appendix);

            return string.Join(" ", hashSet).Trim();
        }

        public static string FilterPhoneNumber(this string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return null;
            }

            // '+' becomes 00, then everything but digits is dropped.
            str = str.Replace("+", "00");
            str = Regex.Replace(str, "[^0-9]", string.Empty);

            // A 10-digit result gets 00 prepended and becomes 12 digits, so the 8-digit check
            // below no longer applies to it. An 8-digit result gets 0047. Example: 12345678 gives
            // 004712345678.
            if (str.Length == 10)
            {
                str = "00" + str;
            }
            if (str.Length == 8)
            {
                str = "0047" + str;
            }

            // Results of two digits or fewer count as no number. IsValidPhoneNumber depends on
            // this.
            return str.Length <= 2 ? null : str;
        }

        public static string ToInternationalPhoneNumber(this string phoneNumber)
        {
            if (phoneNumber == null || phoneNumber.Length <= 5)
            {
                return phoneNumber;
            }
            if (phoneNumber.OrdStartsWith("+"))
            {
                return phoneNumber;
            }
            // Strings of five characters or fewer, and those already starting with +, are returned
            // unchanged. 00 is rewritten as +, and anything else gets +47. Example: 004712345678
            // gives +4712345678.
            return phoneNumber.OrdStartsWith("00") ? "+" + phoneNumber.Substring(2) : "+47" + phoneNumber;
        }

        public static string FilterRoomName(this string str)
        {
            // Transliterates æ, ø and å in both cases, then keeps ASCII letters only. Example:
            // Møterom 2 gives Moterom.
            str = str.Replace('æ', 'e').Replace('ø', 'o').Replace('å', 'a')
                     .Replace('Æ', 'E').Replace('Ø', 'O').Replace('Å', 'A');
            return Regex.Replace(str, "[^A-Za-z]", string.Empty);
        }

        public static string FilterName(this string str)
        {
            // Keeps regex word characters (letters, digits, underscore, Unicode letters) and
            // spaces, then trims the ends.
            str = Regex.Replace(str, "[^\\w ]", "").Trim();
            return str;
        }

        public static bool IsValidPhoneNumber(this string str)
        {
            return FilterPhoneNumber(str) != null;
        }

        public static string FilterEmailAddress(this string str)
        {
            return IsValidEmailAddress(str) ? str : null;
        }

        public static bool IsValidEmailAddress(this string str)
        {
            // The pattern is unanchored, so any string with an '@' followed somewhere later by a
            // '.' passes.
            return str != null && Regex.IsMatch(str, ".*?@.*?\\..*?");
        }

        public static bool IsValidPassword(this string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return false;
            // A password with leading or trailing whitespace is rejected rather than trimmed.
            if (str != str.Trim()) return false;
            return str.Length >= 4;
        }

        public static bool IsValidStrongPassword(this string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return false;
            if (str != str.Trim()) return false;
            // Strong means at least eight characters with at least one digit, with the same
            // whitespace rules as IsValidPassword.
            return str.Length >= 8 && str.Count(char.IsDigit) >= 1;
        }

        public static bool IsValidCustomerId(this string str)
        {
            // Any text that parses as a long passes, including a leading sign.
            return !string.IsNullOrWhiteSpace(str) && long.TryParse(str, out _);
        }

        public static bool IsValidContactId(this string str)
        {
            return !string.IsNullOrWhiteSpace(str) && str.Contains("-");
        }

        public static bool IsValidSerial(this string str)
        {
            // Every character must be a hex digit in either case or '-'. A string of only dashes
            // passes.
            return string.IsNullOrWhiteSpace(str) == false && str.ToUpperInvariant().ToCharArray().All(v => v.IsHexDigit() || v.Equals('-'));
        }

        public static bool GetSerial(this string str, out string serial)
        {
            if (str.IsValidSerial() == false)
            {
                serial = "";
                return false;
            }

            // Dashes are dropped and the rest uppercased. Example: ab-12 gives AB12, and a string
            // of only dashes gives an empty serial.
            serial = str.ToUpperInvariant().ToCharArray().Where(v => v.IsHexDigit()).ToArray().Aggregate("", (current, d) => current + d.ToString());
            return true;
        }

        public static string FilterAlphaNumericOnly(this string s)
        {
            // No uppercasing happens first, so lowercase letters are dropped. Example: aB3 gives
            // B3.
            return s.ToCharArray().Where(v => v.IsAlNum()).ToArray().Aggregate("", (current, d) => current + d.ToString());
        }

        public static string ToNullSerial(this string str)
        {
            return str.GetSerial(out var serial) == false ? null : serial;
        }

        public static string ToNullMacAddress(this string str)
        {
            return str.GetMacAddress(out var macAddress) == false ? null : macAddress;
        }

        public static bool GetMacAddress(this string str, out string mac)
        {
            mac = null;
            var buffer = new char[MacLengthLong];

            if (str == null)
                return false;

            // Raw length must be between 12 and 17 characters before separators are removed. The
            // check after removal requires exactly 12 hex digits.
            if (str.Length > MacLengthLong)
                return false;

            if (str.Length < MacLengthShort)
                return false;

            var inputAddress = str.Replace(":", "").Replace("-", "").ToUpperInvariant().ToCharArray();
            if (inputAddress.Length != MacLengthShort || inputAddress.Any(v => !v.IsHexDigit()))
            {
                return false;
            }

            var j = 0;
            for (var i = 0; i < buffer.Length; i++)
            {
                // Positions 2, 5, 8, 11 and 14 get colons and the rest take hex digits in order.
                // Example: aa-bb-cc-dd-ee-ff gives AA:BB:CC:DD:EE:FF.
                buffer[i] = i > 0 && ((i + 1) % 3 == 0) ? ':' : inputAddress[j++];
            }
            mac = new string(buffer);

            return true;
        }

        public static bool InvEquals(this string a, string b)
        {
            // Two nulls are equal. Null compared with a non-null string is unequal.
            return a?.Equals(b, StringComparison.InvariantCultureIgnoreCase) ?? b == null;
        }

        public static string Limit(this string s, int maxLength)
        {
            if (s == null) return null;
            // Like Truncate without the ellipsis, but it returns null for null input.
            return s.Length <= maxLength ? s : s.Substring(0, maxLength);
        }

        public static bool InvContains(this string a, string b)
        {
            // Returns false when either side is null instead of throwing.
            return a != null && b != null && a.Contains(b, StringComparison.InvariantCultureIgnoreCase);
        }
    }

    public static class TcpClientExtensions
    {
        public static bool SafeIsConnected(this TcpClient client)
        {
            try
            {
                // A null client, or any exception thrown while reading Connected, reports as not
                // connected.
                return client?.Connected ?? false;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Boolean flag whose writes are atomic and report whether the value actually changed.
    /// </summary>
    public class Toggle
    {
        /// <summary>
        /// Stores the flag as 0 or 1 because Interlocked.Exchange works on int. The default is
        /// false.
        /// </summary>
        private int _value;
        public Toggle() { }
        public Toggle(bool value)
        {
            Set(value);
        }

        /// <summary>
        /// This is a thread safe function that sets the internal value and returns true if the value was changed,
        /// or false if it already had that value.
        /// </summary>
        public bool Set(bool value)
        {
            var setVal = value ? 1 : 0;
            // Exchange returns the previous value, so a result different from the new one means
            // this call changed it.
            return System.Threading.Interlocked.Exchange(ref _value, setVal) != setVal;
        }

        /// <summary>
        /// Gets the current value.
        /// </summary>
        public bool Value => _value != 0;
    }
}
