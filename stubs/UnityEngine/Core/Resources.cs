// Stand-in for UnityEngine.Resources: Load/LoadAll return the assets the host or a test registered under a path
// with Resources.Register (our API); anything else is not found.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly List<KeyValuePair<string, Object>> s_Assets = new List<KeyValuePair<string, Object>>();

		static string Normalize(string path) { return (path ?? string.Empty).Replace('\\', '/').Trim('/'); }

		/// <summary>Host/test API (not Unity's): makes asset loadable at path (a path without extension, e.g. "Paintmaps/Paintmap-1").</summary>
		public static void Register(string path, Object asset)
		{
			s_Assets.Add(new KeyValuePair<string, Object>(Normalize(path), asset));
		}
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = Normalize(path);
			foreach (KeyValuePair<string, Object> pair in s_Assets)
				if (pair.Key == key && Object.IsAlive(pair.Value) && systemTypeInstance.IsInstanceOfType(pair.Value)) return pair.Value;
			return null;
		}

		/// <summary>Every registered asset of the type at path or in the folder path (and its subfolders).</summary>
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string folder = Normalize(path);
			var result = new List<Object>();
			foreach (KeyValuePair<string, Object> pair in s_Assets)
			{
				bool inside = folder.Length == 0 || pair.Key == folder || pair.Key.StartsWith(folder + "/", StringComparison.Ordinal);
				if (inside && Object.IsAlive(pair.Value) && systemTypeInstance.IsInstanceOfType(pair.Value)) result.Add(pair.Value);
			}
			return result.ToArray();
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			Object[] found = LoadAll(path, typeof(T));
			T[] result = new T[found.Length];
			for (int i = 0; i < found.Length; i++) result[i] = (T)found[i];
			return result;
		}

		/// <summary>Nothing is held in memory here, so the operation is done at once.</summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}

		internal static void ResetInternal() { s_Assets.Clear(); }
	}
}
