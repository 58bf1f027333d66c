// Stand-in for Xamarin.Essentials SecureStorage: keys and values kept in a key=value file,
// securestorage.txt, in the folder that the XAMARIN_ESSENTIALS_STORAGE environment variable names,
// else in LocalApplicationData/Xamarin.Essentials. Keys and values are stored URI-escaped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Values lie in the file as plain text that is only URI-escaped, unlike Xamarin.Essentials,
    /// which encrypts them with the platform's key store.
    /// </summary>
    public static class SecureStorage
    {
        private static readonly object FileLock = new object();

        /// <summary>
        /// The stored value of <paramref name="key"/>, or null when none is stored.
        /// </summary>
        public static Task<string> GetAsync(string key)
        {
            lock (FileLock)
            {
                Read().TryGetValue(key, out var value);
                return Task.FromResult(value);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            lock (FileLock)
            {
                var values = Read();
                values[key] = value;
                Write(values);
            }

            return Task.CompletedTask;
        }

        private static string FilePath()
        {
            var folder = Environment.GetEnvironmentVariable("XAMARIN_ESSENTIALS_STORAGE");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Xamarin.Essentials");
            }

            return Path.Combine(folder, "securestorage.txt");
        }

        private static Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            var path = FilePath();
            if (!File.Exists(path))
            {
                return values;
            }

            foreach (var line in File.ReadAllLines(path))
            {
                var separator = line.IndexOf('=');
                if (separator < 0)
                {
                    continue;
                }

                values[Uri.UnescapeDataString(line.Substring(0, separator))] =
                    Uri.UnescapeDataString(line.Substring(separator + 1));
            }

            return values;
        }

        private static void Write(Dictionary<string, string> values)
        {
            var path = FilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var lines = new List<string>();
            foreach (var pair in values)
            {
                lines.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value));
            }

            File.WriteAllLines(path, lines);
        }
    }
}
