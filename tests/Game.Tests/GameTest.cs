using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Base of the tests: each test starts from an empty engine and its own data folder, and boots the game through
	/// FirstLoader with the host's scenes, as the host program does.
	/// </summary>
	public abstract class GameTest : IDisposable
	{
		protected readonly string DataPath;

		protected GameTest()
		{
			EngineLoop.Reset();
			DataPath = Path.Combine(Path.GetTempPath(), "ssc-tests", Guid.NewGuid().ToString("N"));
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
			EngineLoop.Reset();
			if (Directory.Exists(DataPath))
			{
				Directory.Delete(DataPath, true);
			}
		}
	}
}
