// Stand-in for UnityEngine.Gizmos and the immediate-mode GUI pieces the code touches (GUI.skin,
// GUISkin, GUIStyle, GUIStyleState): they hold their settings and draw nothing.

namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		/// <summary>Back to white and the identity matrix (for EngineLoop.Reset).</summary>
		internal static void ResetInternal()
		{
			color = Color.white;
			matrix = Matrix4x4.identity;
		}

		/// <summary>
		/// These draw calls do nothing in this stub, unlike Unity, which draws the shapes in the
		/// Scene view when they are called from OnDrawGizmos.
		/// </summary>
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawIcon(Vector3 center, string name) { }
	}

	public class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public TextAnchor alignment;
		public bool richText;
		public int fontSize;

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			if (other == null)
				return;
			normal = new GUIStyleState { textColor = other.normal.textColor };
			alignment = other.alignment;
			richText = other.richText;
			fontSize = other.fontSize;
		}
	}

	public class GUISkin : Object
	{
		public GUIStyle label = new GUIStyle();
	}

	public static class GUI
	{
		private static GUISkin s_skin;

		public static GUISkin skin
		{
			get
			{
				if (s_skin == null)
					s_skin = new GUISkin { name = "GameSkin" };
				return s_skin;
			}
			set { s_skin = value; }
		}
	}
}
