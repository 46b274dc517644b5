// Stand-in for UnityEngine.Gradient (+ GradientColorKey, GradientAlphaKey, GradientMode): colour and
// alpha keys over 0..1, evaluated for real (linear blend, or fixed steps).
using System;

namespace UnityEngine
{
	public enum GradientMode
	{
		Blend = 0,
		Fixed = 1
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public class Gradient
	{
		private GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		private GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientMode mode { get; set; }

		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])_colorKeys.Clone(); }
			set { _colorKeys = Sorted(value, k => k.time); }
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])_alphaKeys.Clone(); }
			set { _alphaKeys = Sorted(value, k => k.time); }
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}

		public Color Evaluate(float time)
		{
			Color c = Sample(_colorKeys, time, k => k.time, k => (Vector4)k.color, Color.white);
			float a = Sample(_alphaKeys, time, k => k.time, k => new Vector4(k.alpha, 0f, 0f, 0f), new Vector4(1f, 0f, 0f, 0f)).x;
			return new Color(c.r, c.g, c.b, a);
		}

		private Vector4 Sample<T>(T[] keys, float time, Func<T, float> timeOf, Func<T, Vector4> valueOf, Vector4 fallback)
		{
			if (keys.Length == 0)
				return fallback;
			if (time <= timeOf(keys[0]))
				return valueOf(keys[0]);
			for (int i = 1; i < keys.Length; i++)
			{
				float t1 = timeOf(keys[i]);
				if (time <= t1)
				{
					if (mode == GradientMode.Fixed)
						return valueOf(keys[i]);
					float t0 = timeOf(keys[i - 1]);
					float s = t1 > t0 ? (time - t0) / (t1 - t0) : 1f;
					return Vector4.Lerp(valueOf(keys[i - 1]), valueOf(keys[i]), s);
				}
			}
			return valueOf(keys[keys.Length - 1]);
		}

		private static T[] Sorted<T>(T[] keys, Func<T, float> timeOf)
		{
			T[] copy = keys != null ? (T[])keys.Clone() : new T[0];
			Array.Sort(copy, (a, b) => timeOf(a).CompareTo(timeOf(b)));
			return copy;
		}
	}
}
