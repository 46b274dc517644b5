// Stand-in for UnityEngine.LayerMask: a bit mask of layers, with a fixed table of the layer
// names the game uses (Unity's built-in layers plus the project's own).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		private static readonly Dictionary<int, string> s_layerNames = new Dictionary<int, string>
		{
			{ 0, "Default" },
			{ 1, "TransparentFX" },
			{ 2, "Ignore Raycast" },
			{ 4, "Water" },
			{ 5, "UI" },
			{ 8, "UICamera" },
			{ 9, "IgnoreAll" },
		};

		private int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

		/// <summary>The layer index of a name, or -1 when no layer has that name.</summary>
		public static int NameToLayer(string layerName)
		{
			foreach (KeyValuePair<int, string> pair in s_layerNames)
				if (pair.Value == layerName)
					return pair.Key;
			return -1;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			if (layerNames == null)
				return mask;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer != -1)
					mask |= 1 << layer;
			}
			return mask;
		}
	}
}
