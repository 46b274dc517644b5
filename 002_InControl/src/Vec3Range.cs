using System;
using UnityEngine;

/// <summary>
/// An axis-aligned box from min to max.
/// </summary>
[Serializable]
public struct Vec3Range
{
	public Vector3 min;
	public Vector3 max;

	public Vec3Range(Vector3 min, Vector3 max)
	{
		this.min = min;
		this.max = max;
	}

	/// <summary>
	/// Halfway between min and max.
	/// </summary>
	public Vector3 Midpoint
	{
		get { return (min + max) * 0.5f; }
	}

	/// <summary>
	/// A new random point in the box, each axis drawn on its own.
	/// </summary>
	public Vector3 Random
	{
		get
		{
			return new Vector3(
				UnityEngine.Random.Range(min.x, max.x),
				UnityEngine.Random.Range(min.y, max.y),
				UnityEngine.Random.Range(min.z, max.z));
		}
	}
}
