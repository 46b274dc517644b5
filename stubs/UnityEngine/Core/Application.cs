// Stand-in for UnityEngine.Application and UnityEngine.Debug: paths, platform facts and quitting (Quit raises
// Application.quitting and sets isQuitRequested for the host); Debug.Log* writes to standard output and raises
// Application.logMessageReceived.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static string s_PersistentDataPath;

		/// <summary>Folder for saves and PlayerPrefs. Settable by the host/tests (our API); default: a folder under the system temp folder.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (string.IsNullOrEmpty(s_PersistentDataPath))
					s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn", "PersistentData");
				Directory.CreateDirectory(s_PersistentDataPath);
				return s_PersistentDataPath;
			}
			set { s_PersistentDataPath = value; }
		}
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }

		public static event Action quitting;
		public static event LogCallback logMessageReceived;

		/// <summary>True once Quit was called; the host exits when it sees it.</summary>
		public static bool isQuitRequested { get; private set; }

		/// <summary>Sends OnApplicationQuit to the scripts, saves PlayerPrefs, raises quitting and sets isQuitRequested.</summary>
		public static void Quit()
		{
			if (isQuitRequested) return;
			isQuitRequested = true;
			EngineLoop.SendApplicationQuit();
			PlayerPrefs.Save();
			try { quitting?.Invoke(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback handlers = logMessageReceived;
			if (handlers == null) return;
			try { handlers(condition, stackTrace, type); }
			catch (Exception e) { Console.Out.WriteLine("Exception in logMessageReceived: " + e); }
		}

		internal static void ResetInternal()
		{
			isQuitRequested = false;
			targetFrameRate = -1;
			runInBackground = false;
		}
	}

	public static class Debug
	{
		static readonly object s_Lock = new object();

		static void Write(LogType type, string text, string stackTrace)
		{
			string prefix = type == LogType.Log ? string.Empty : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
			lock (s_Lock) Console.Out.WriteLine(prefix + text);
			Application.RaiseLog(text, stackTrace ?? string.Empty, type);
		}

		static string Text(object message) { return message == null ? "Null" : message.ToString(); }

		public static void Log(object message) { Write(LogType.Log, Text(message), null); }
		public static void LogWarning(object message) { Write(LogType.Warning, Text(message), null); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, Text(message), null); }
		public static void LogError(object message) { Write(LogType.Error, Text(message), null); }
		public static void LogError(object message, Object context) { Write(LogType.Error, Text(message), null); }
		public static void LogException(Exception exception) { LogException(exception, null); }

		public static void LogException(Exception exception, Object context)
		{
			if (exception == null) return;
			Write(LogType.Exception, exception.ToString(), exception.StackTrace);
		}
	}
}
