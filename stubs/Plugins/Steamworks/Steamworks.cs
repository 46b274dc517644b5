// Stand-in for Steamworks.NET (namespace Steamworks) with no Steam client: SteamManager never initialises, every
// call returns its failure value (false, "", 0) and callbacks are never dispatched.
namespace Steamworks
{
	public struct UserStatsReceived_t
	{
	}

	public struct UserAchievementStored_t
	{
		public string m_rgchAchievementName;
	}

	/// <summary>A registered callback; with no Steam client it is never called.</summary>
	public class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		private readonly DispatchDelegate _handler;

		private Callback(DispatchDelegate handler)
		{
			_handler = handler;
		}

		public static Callback<T> Create(DispatchDelegate handler)
		{
			return new Callback<T>(handler);
		}
	}

	public static class SteamUserStats
	{
		public static bool RequestCurrentStats()
		{
			return false;
		}

		public static bool GetAchievement(string name, out bool achieved)
		{
			achieved = false;
			return false;
		}

		public static bool SetAchievement(string name)
		{
			return false;
		}

		public static bool StoreStats()
		{
			return false;
		}
	}

	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			return string.Empty;
		}
	}

	public static class SteamApps
	{
		public static int GetAppBuildId()
		{
			return 0;
		}
	}
}
