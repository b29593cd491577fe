// Stand-in for Unity's PlayerPrefs (UnityEngine, a host program not rebuilt here): kept in a text file (UnityHost.Host.PrefsPath).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityHost;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;

		internal static void Drop() { prefs = null; }

		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs != null)
					return prefs;
				prefs = new Dictionary<string, object>();
				if (File.Exists(Host.PrefsPath))
					foreach (string line in File.ReadAllLines(Host.PrefsPath))
					{
						string[] f = line.Split('\t');
						if (f.Length != 3)
							continue;
						string key = Unescape(f[1]), value = Unescape(f[2]);
						if (f[0] == "i" && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
							prefs[key] = i;
						else if (f[0] == "f" && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float x))
							prefs[key] = x;
						else if (f[0] == "s")
							prefs[key] = value;
					}
				return prefs;
			}
		}

		public static int GetInt(string key, int defaultValue = 0) { return Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return Prefs.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }

		public static void DeleteAll()
		{
			Prefs.Clear();
			Save();
		}

		static void Set(string key, object value)
		{
			Prefs[key] = value;
			// Every set is written to the file at once, while Unity keeps changes in memory until
			// Save is called or the application quits.
			Save();
		}

		public static void Save()
		{
			var sb = new StringBuilder();
			foreach (var pair in Prefs)
			{
				string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
				string value = pair.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : System.Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(value)).Append('\n');
			}
			string dir = Path.GetDirectoryName(Path.GetFullPath(Host.PrefsPath));
			Directory.CreateDirectory(dir);
			File.WriteAllText(Host.PrefsPath, sb.ToString());
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length)
				{
					sb.Append(s[i]);
					continue;
				}
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}
	}
}
