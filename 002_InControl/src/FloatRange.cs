using System;
using UnityEngine;

/// <summary>
/// A span of floats from min to max, set in the inspector.
/// </summary>
[Serializable]
public struct FloatRange
{
	public float min;
	public float max;

	public FloatRange(float min, float max)
	{
		this.min = min;
		this.max = max;
	}

	/// <summary>
	/// A new random value between min and max, both included.
	/// </summary>
	public float Random
	{
		get { return UnityEngine.Random.Range(min, max); }
	}

	/// <summary>
	/// From min at 0 to max at 1; alpha is clamped to [0, 1].
	/// </summary>
	public float Lerp(float alpha)
	{
		return Mathf.Lerp(min, max, alpha);
	}

	/// <summary>
	/// Where value lies between min (0) and max (1), clamped to [0, 1].
	/// </summary>
	public float InverseLerp(float value)
	{
		return Mathf.InverseLerp(min, max, value);
	}

	public float Clamp(float value)
	{
		return Mathf.Clamp(value, min, max);
	}

	/// <summary>
	/// True when value lies between min and max, both included.
	/// </summary>
	public bool Contains(float value)
	{
		return value >= min && value <= max;
	}

	/// <summary>
	/// Scales both ends.
	/// </summary>
	public static FloatRange operator *(FloatRange range, float scale)
	{
		return new FloatRange(range.min * scale, range.max * scale);
	}
}
