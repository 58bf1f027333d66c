/*
 * Static helpers for a locked shared Random, base64 encoding and decoding, and SHA-1, MD5 and
 * SHA-256 digests as lowercase hex. Decoding accepts '-', '_' and ',' in place of '+', '/' and
 * '='. The bytes can be read as UTF-8 or VeltelioEncoding text. The verify methods compare the
 * computed hex digest with a given string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using static Veltelio.Util.Translation;

namespace Veltelio.Utils.Crypto
{
    public static class Crypt
    {
        /// <summary>
        /// System.Random is not thread-safe, so both Random overloads lock on this instance.
        /// </summary>
        private static readonly Random RandomGenerator = new Random();

        /// <summary>
        /// The result is between 0 and max - 1. A max of 0 returns 0.
        /// </summary>
        public static int Random(int max)
        {
            lock (RandomGenerator)
            {
                return RandomGenerator.Next(max);
            }
        }

        /// <summary>
        /// min is inclusive and max is exclusive. For example, (1, 4) gives 1, 2 or 3.
        /// </summary>
        public static int Random(int min, int max)
        {
            lock (RandomGenerator)
            {
                return RandomGenerator.Next(min, max);
            }
        }

        public static string Base64Encode(string s)
        {
            var utf8 = Encoding.UTF8.GetBytes(s);
            return Base64Encode(utf8);
        }

        public static string Base64Encode(byte[] data)
        {
            return Convert.ToBase64String(data);
        }

        public static string Base64Encode(byte[] data, int offset, int count)
        {
            return Convert.ToBase64String(data, offset, count);
        }

        public static byte[] Base64Decode(string s)
        {
            // Null is treated as an empty string and decodes to an empty array.
            var ts = (s ?? "").ToCharArray();
            for(var i = 0; i < ts.Length; i++)
            {
                // For example, "ab-_" becomes "ab+/". Other characters pass through unchanged.
                switch (ts[i])
                {
                    case '-':
                        ts[i] = '+';
                        break;
                    case '_':
                        ts[i] = '/';
                        break;
                    case ',':
                        // Base 64 should never really have comma in it.. so the only explanation for it cobtaining commas,
                        // is that the = in the tail, has been replaced by a comma
                        ts[i] = '=';
                        break;
                }
            }

            // Missing padding is not added back, so the input must still be valid base64 after
            // mapping. Otherwise Convert throws FormatException.
            return Convert.FromBase64CharArray(ts, 0, ts.Length);
        }

        public static string Base64DecodeString(string s)
        {
            var bytes = Base64Decode(s);
            var res = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            return res;
        }

        public static string Base64Decode1252String(string s)
        {
            var bytes = Base64Decode(s);
            var res = VeltelioEncoding.GetString(bytes, 0, bytes.Length); // 1252 => iso-8859-1
            return res;
        }

        public static string Sha1Sum(byte[] data)
        {
            using(var sha = SHA1.Create())
            {
                var hash = sha.ComputeHash(data);
                // BitConverter gives text like "AB-CD". Removing the dashes and lowercasing turns
                // it into "abcd".
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        public static string Md5Hash(Stream stream)
        {

            using(var sha = MD5.Create())
            {
                // The hash covers the stream from its current position to its end. The stream is
                // left open.
                var hash = sha.ComputeHash(stream);
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        public static string Md5Sum(byte[] data)
        {

            using(var sha = MD5.Create())
            {
                var hash = sha.ComputeHash(data);
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        public static string Md5SumUtf8(string s)
        {
            var utf8 = Encoding.UTF8.GetBytes(s);
            return Md5Sum(utf8);
        }

        public static string Sha1SumUtf8(string s)
        {
            var utf8 = Encoding.UTF8.GetBytes(s);
            return Sha1Sum(utf8);
        }

        public static bool Sha1Verify(byte[] data, string hash)
        {
            // Equals is an ordinal, case-sensitive comparison, so the hash must be lowercase hex
            // with no dashes to match.
            return Sha1Sum(data).Equals(hash);
        }

        public static string Sha256Sum(byte[] data)
        {
            using(var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(data);
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        public static string Sha256SumUtf8(string s)
        {
            var utf8 = Encoding.UTF8.GetBytes(s);
            return Sha256Sum(utf8);
        }

        public static bool Sha256Verify(byte[] data, string hash)
        {
            // As with Sha1Verify, only lowercase hex with no dashes can match.
            return Sha256Sum(data).Equals(hash);
        }
    }
}
