using System;
using System.Collections.Generic;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Base of the tests: each test starts from an empty engine and its own data folder, and boots the game through
	/// FirstLoader with the host's scenes, as the host program does. Exceptions the game's scripts throw are logged by
	/// the engine loop and collected here.
	/// </summary>
	public abstract class GameTest : IDisposable
	{
		protected readonly string DataPath;
		protected readonly List<string> Exceptions = new List<string>();

		protected GameTest()
		{
			EngineLoop.Reset();
			DataPath = Path.Combine(Path.GetTempPath(), "ssc-tests", Guid.NewGuid().ToString("N"));
			Application.logMessageReceived += OnLog;
		}

		void OnLog(string message, string stackTrace, LogType type)
		{
			if (type == LogType.Exception)
			{
				Exceptions.Add(message + "\n" + stackTrace);
			}
		}

		/// <summary>The frames so far threw nothing.</summary>
		protected void AssertRanClean()
		{
			Assert.Equal(new string[0], Exceptions.ToArray());
		}

		protected void Boot()
		{
			Program.Boot(DataPath);
		}

		protected static void Advance(float seconds)
		{
			Program.Advance(seconds);
		}

		public void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			EngineLoop.Reset();
			if (Directory.Exists(DataPath))
			{
				Directory.Delete(DataPath, true);
			}
		}
	}
}
