// Stand-in for Unity's UnityEngine.PlayerPrefs: headless; kept in playerprefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_values;
        static string s_file;

        static Dictionary<string, string> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
                if (s_values == null || s_file != file)
                {
                    s_file = file;
                    s_values = File.Exists(file)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                        : new Dictionary<string, string>();
                }
                return s_values;
            }
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            string value;
            int result;
            return Values.TryGetValue(key, out value) && int.TryParse(value, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Each SetInt writes the file at once, while Unity keeps changes in memory until Save is
        /// called or the application quits.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            Values[key] = value.ToString();
            Save();
        }

        public static void Save()
        {
            Dictionary<string, string> values = Values;
            File.WriteAllText(s_file, JsonSerializer.Serialize(values));
        }
    }
}
