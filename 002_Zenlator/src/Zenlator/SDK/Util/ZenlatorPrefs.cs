using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Zenlator.SDK.Util {
    /// <summary>
    /// Tuning values read from "prefs.txt" in the persistent data folder, one "key=value" a line
    /// (invariant culture). The file is read on first use; a missing key or file gives the default.
    /// </summary>
    public static class ZenlatorPrefs {
        private static Dictionary<string, string> _values;

        public static int GetInt(string key, int defaultValue) {
            return TryGet(key, out var text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
                ? value
                : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue) {
            return TryGet(key, out var text) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
                ? value
                : defaultValue;
        }

        private static bool TryGet(string key, out string text) {
            if (_values == null) {
                _values = new Dictionary<string, string>();
                var path = Path.Combine(Application.persistentDataPath, "prefs.txt");
                if (File.Exists(path)) {
                    foreach (var line in File.ReadAllLines(path)) {
                        var separator = line.IndexOf('=');
                        if (separator > 0) _values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                    }
                }
            }

            return _values.TryGetValue(key, out text);
        }
    }
}
