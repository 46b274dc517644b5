using System;
using UnityEngine;

/// <summary>
/// An axis-aligned box from min to max, e.g. the bounds of a UI rect.
/// </summary>
[Serializable]
public struct Vec2Range
{
	public Vector2 min;
	public Vector2 max;

	/// <summary>
	/// A new random point in the box, edges included.
	/// </summary>
	public Vector2 Random
	{
		get { return new Vector2(UnityEngine.Random.Range(min.x, max.x), UnityEngine.Random.Range(min.y, max.y)); }
	}

	/// <summary>
	/// True when point lies in the box, edges included.
	/// </summary>
	public bool Contains(Vector2 point)
	{
		return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
	}
}
