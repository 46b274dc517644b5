// Stand-in for UnityEngine.PlayerPrefs: typed key/value preferences kept in memory and written by Save() (and on
// Application.Quit) to "PlayerPrefs.txt" under Application.persistentDataPath; read back on first use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_Values;
		static string s_LoadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				string path = FilePath;
				if (s_Values == null || s_LoadedFrom != path) Load(path);
				return s_Values;
			}
		}

		static void Load(string path)
		{
			s_Values = new Dictionary<string, object>();
			s_LoadedFrom = path;
			if (!File.Exists(path)) return;
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3) continue;
				string key = Uri.UnescapeDataString(parts[1]);
				string text = Uri.UnescapeDataString(parts[2]);
				switch (parts[0])
				{
					case "i": if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) s_Values[key] = i; break;
					case "f": if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) s_Values[key] = f; break;
					case "s": s_Values[key] = text; break;
				}
			}
		}
		public static void SetString(string key, string value) { Values[key] = value ?? string.Empty; }
		public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static void DeleteAll() { Values.Clear(); }

		/// <summary>Writes every preference to disk.</summary>
		public static void Save()
		{
			var sb = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in Values)
			{
				string kind = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
				string text = pair.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
				sb.Append(kind).Append('\t').Append(Uri.EscapeDataString(pair.Key)).Append('\t').Append(Uri.EscapeDataString(text)).Append('\n');
			}
			string path = FilePath;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
		}

		/// <summary>Drops the in-memory values (not the file); the next use reads the file again.</summary>
		internal static void ResetCache()
		{
			s_Values = null;
			s_LoadedFrom = null;
		}
	}
}
