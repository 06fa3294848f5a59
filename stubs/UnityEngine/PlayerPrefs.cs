// Stand-in for the Unity engine's PlayerPrefs: kept in a file under Application.persistentDataPath,
// read on first use and written by Save, so what was saved survives a restart of the program.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
    public static class PlayerPrefs {
        static Dictionary<string, string> _values;

        static string FilePath {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        static Dictionary<string, string> Values {
            get {
                if (_values == null) {
                    _values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return _values;
            }
        }

        public static void SetString(string key, string value) {
            Values[key] = value;
        }

        public static string GetString(string key) {
            string value;
            return Values.TryGetValue(key, out value) ? value : string.Empty;
        }

        public static bool HasKey(string key) {
            return Values.ContainsKey(key);
        }

        public static void DeleteAll() {
            Values.Clear();
        }

        public static void Save() {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        /// <summary>Drops what is held in memory: the next use reads the file again, as a new run does.</summary>
        internal static void Forget() {
            _values = null;
        }
    }
}
