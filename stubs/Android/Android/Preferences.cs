// Stand-in for Android.Preferences.PreferenceManager (Mono.Android): the app's default shared
// preferences, kept as Android keeps them, in shared_prefs/<package>_preferences.xml under the
// app's folder of the stand-in device.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.StandIn;

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return new FileSharedPreferences(Path.Combine(StandInDevice.AppDataFolder, "shared_prefs", context.PackageName + "_preferences.xml"));
        }

        sealed class FileSharedPreferences : ISharedPreferences
        {
            static readonly object Gate = new object();
            readonly string _path;

            public FileSharedPreferences(string path)
            {
                _path = path;
            }

            public string GetString(string key, string defValue)
            {
                lock (Gate)
                {
                    // Reads the file again on every call, where Android loads it once and answers
                    // from memory.
                    return Load().TryGetValue(key, out var value) ? value : defValue;
                }
            }

            public ISharedPreferencesEditor Edit()
            {
                return new Editor(this);
            }

            Dictionary<string, string> Load()
            {
                if (!File.Exists(_path))
                {
                    return new Dictionary<string, string>();
                }
                // Only string entries are read, so a later save drops entries of other types that
                // Android would keep.
                return XDocument.Load(_path).Root.Elements("string")
                    .ToDictionary(e => (string)e.Attribute("name"), e => e.Value);
            }

            void Save(Dictionary<string, string> changes)
            {
                lock (Gate)
                {
                    var values = Load();
                    foreach (var change in changes)
                    {
                        values[change.Key] = change.Value;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(_path));
                    new XDocument(new XElement("map", values.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value)))).Save(_path);
                }
            }

            sealed class Editor : ISharedPreferencesEditor
            {
                readonly FileSharedPreferences _preferences;
                readonly Dictionary<string, string> _changes = new Dictionary<string, string>();

                public Editor(FileSharedPreferences preferences)
                {
                    _preferences = preferences;
                }

                public ISharedPreferencesEditor PutString(string key, string value)
                {
                    // A null value is stored and reads back as an empty string, where Android
                    // takes null as removing the key.
                    _changes[key] = value;
                    return this;
                }

                /// <summary>
                /// Writes the changes to the file (at once; Android writes in the background).
                /// </summary>
                public void Apply()
                {
                    _preferences.Save(_changes);
                }
            }
        }
    }
}
