using System;
using UnityEngine;

/// <summary>
/// A span of whole numbers from min to max, set in the inspector.
/// </summary>
[Serializable]
public struct IntRange
{
	public int min;
	public int max;

	public IntRange(int min, int max)
	{
		this.min = min;
		this.max = max;
	}

	/// <summary>
	/// A new random whole number from min to max, both included.
	/// </summary>
	public int Random
	{
		get { return UnityEngine.Random.Range(min, max + 1); }
	}

	/// <summary>
	/// From min at 0 to max at 1 (alpha clamped to [0, 1]), not rounded.
	/// </summary>
	public float Lerp(float alpha)
	{
		return Mathf.Lerp(min, max, alpha);
	}
}
