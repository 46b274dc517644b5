// Stand-in for UnityEngine.Random: Unity's static random API on a seedable System.Random.
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static System.Random s_random = new System.Random();

		/// <summary>Restarts the sequence from the given seed (tests use this for repeatable runs).</summary>
		public static void InitState(int seed) { s_random = new System.Random(seed); }

		/// <summary>A number from 0 to 1, both included.</summary>
		public static float value => (float)(s_random.Next(0, 16777217) / 16777216.0);

		/// <summary>A float from min to max, both included.</summary>
		public static float Range(float min, float max) => min + (max - min) * value;

		/// <summary>An int from min (included) to max (excluded); min when max is not above it.</summary>
		public static int Range(int min, int max) => max > min ? s_random.Next(min, max) : min;

		public static Vector3 onUnitSphere
		{
			get
			{
				// Uniform direction: z uniform in [-1, 1] and an angle round the z axis.
				float z = Range(-1f, 1f);
				float angle = Range(0f, 2f * Mathf.PI);
				float r = Mathf.Sqrt(Mathf.Max(0f, 1f - z * z));
				return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
			}
		}

		public static Vector3 insideUnitSphere => onUnitSphere * MathF.Pow(value, 1f / 3f);

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = Range(0f, 2f * Mathf.PI);
				float r = Mathf.Sqrt(value);
				return new Vector2(r * Mathf.Cos(angle), r * Mathf.Sin(angle));
			}
		}
	}
}
