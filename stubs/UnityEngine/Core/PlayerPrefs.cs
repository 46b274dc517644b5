// Stand-in for UnityEngine.PlayerPrefs: string preferences kept in memory and written by Save() (and on
// Application.Quit) to "PlayerPrefs.txt" under Application.persistentDataPath; read back on first use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_Values;
		static string s_LoadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, string> Values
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
			s_Values = new Dictionary<string, string>();
			s_LoadedFrom = path;
			if (!File.Exists(path)) return;
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3 || parts[0] != "s") continue;
				s_Values[Uri.UnescapeDataString(parts[1])] = Uri.UnescapeDataString(parts[2]);
			}
		}
		public static void SetString(string key, string value) { Values[key] = value ?? string.Empty; }
		public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
		public static void DeleteAll() { Values.Clear(); }

		/// <summary>Writes every preference to disk.</summary>
		public static void Save()
		{
			var sb = new StringBuilder();
			foreach (KeyValuePair<string, string> pair in Values)
			{
				sb.Append("s\t").Append(Uri.EscapeDataString(pair.Key)).Append('\t').Append(Uri.EscapeDataString(pair.Value)).Append('\n');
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
