// Stand-in for UnityEngine.Screen, Resolution, Cursor and QualitySettings: they hold the values they are given
// (a 1920x1080 virtual display with a fixed list of modes); nothing is shown or changed on a real display.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static class Screen
	{
		static readonly Resolution s_Desktop = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
		static readonly int[,] s_Modes = { { 1280, 720 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };
		static int s_Width, s_Height;

		static Screen() { ResetInternal(); }

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
		public static bool fullScreen { get; set; }

		/// <summary>The display's own mode (the desktop), whatever the window size.</summary>
		public static Resolution currentResolution { get { return s_Desktop; } }

		/// <summary>The modes the virtual display supports, smallest first.</summary>
		public static Resolution[] resolutions
		{
			get
			{
				var result = new Resolution[s_Modes.GetLength(0)];
				for (int i = 0; i < result.Length; i++)
					result[i] = new Resolution { width = s_Modes[i, 0], height = s_Modes[i, 1], refreshRate = s_Desktop.refreshRate };
				return result;
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			s_Width = width;
			s_Height = height;
			fullScreen = fullscreen;
		}

		internal static void ResetInternal()
		{
			s_Width = s_Desktop.width;
			s_Height = s_Desktop.height;
			fullScreen = true;
		}
	}

	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }

		internal static void ResetInternal()
		{
			visible = true;
			lockState = CursorLockMode.None;
		}
	}

	public static class QualitySettings
	{
		static readonly string[] s_Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
		static int s_Level = s_Names.Length - 1;

		public static string[] names { get { return (string[])s_Names.Clone(); } }
		public static int vSyncCount { get; set; } = 1;

		public static int GetQualityLevel() { return s_Level; }

		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
		{
			s_Level = index < 0 ? 0 : index >= s_Names.Length ? s_Names.Length - 1 : index;
		}

		internal static void ResetInternal()
		{
			s_Level = s_Names.Length - 1;
			vSyncCount = 1;
		}
	}
}
