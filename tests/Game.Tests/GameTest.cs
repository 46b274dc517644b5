using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
			ClearStaticLenses();
			DataPath = Path.Combine(Path.GetTempPath(), "ssc-tests", Guid.NewGuid().ToString("N"));
			Application.logMessageReceived += OnLog;
		}

		/// <summary>
		/// The game's static lenses (time scale, music volume, cursor …) live for the process, as the game runs once per
		/// process; each test starts them with no requests, as a new process would.
		/// </summary>
		static void ClearStaticLenses()
		{
			var lenses = typeof(GameManager).Assembly.GetTypes()
				.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				.Where(f => !f.FieldType.ContainsGenericParameters && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(LensManager<>))
				.Select(f => f.GetValue(null))
				.Where(lens => lens != null);
			foreach (object lens in lenses)
			{
				((System.Collections.IList)SceneFiller.Get(lens, "_requests")).Clear();
				lens.GetType().GetMethod("EvaluateRequests").Invoke(lens, null);
			}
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

		/// <summary>
		/// Earns unlock XP with the dev build's unlock key and smashes each reward open, as a developer does, until
		/// done (the config must set buildMode = Dev).
		/// </summary>
		protected static void EarnUnlocksWithTheDevKey(Func<bool> done, int maxRounds = 10)
		{
			for (int round = 0; round < maxRounds && !done(); round++)
			{
				Press("key LeftShift U");
				Advance(3f);
				for (int i = 0; i < 14; i++)
				{
					Press("press 1 Action2");
				}
				Advance(3f);
				Press("press 1 Action1");
				Advance(3f);
				Press("press 1 Action1");
			}
		}

		/// <summary>Runs a host line, then half a second of frames.</summary>
		protected static void Press(string line)
		{
			Program.Run(line);
			Advance(0.5f);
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
