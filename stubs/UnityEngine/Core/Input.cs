// Stand-in for UnityEngine.Input (keyboard only): key state comes from the host through Input.SetKey (our API);
// GetKeyDown is true for exactly the one frame that follows a press.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Minus = 45,
		Alpha1 = 49,
		Alpha2 = 50,
		Equals = 61,
		Backslash = 92,
		BackQuote = 96,
		H = 104,
		J = 106,
		R = 114,
		T = 116,
		U = 117,
		Y = 121,
		LeftArrow = 276,
		F2 = 283,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_NextHeld = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_PendingDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();

		/// <summary>Host/test API (not Unity's): presses or releases a key; scripts see it from the next frame on.</summary>
		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
			{
				if (s_NextHeld.Add(key)) s_PendingDown.Add(key);
			}
			else
			{
				s_NextHeld.Remove(key);
			}
		}

		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }

		internal static void BeginFrame()
		{
			s_Held.Clear();
			s_Held.UnionWith(s_NextHeld);
			s_Down.Clear();
			s_Down.UnionWith(s_PendingDown);
			s_PendingDown.Clear();
		}

		internal static void ResetInternal()
		{
			s_NextHeld.Clear();
			s_PendingDown.Clear();
			s_Held.Clear();
			s_Down.Clear();
		}
	}
}
