using System;

/// <summary>
/// Data kept per node of an AdvSpline and blended between the two nodes around a point.
/// </summary>
[Serializable]
public abstract class SplineNodeData
{
	/// <summary>
	/// Sets this data to the blend of a (alpha 0) and b (alpha 1); both are of this data's class.
	/// </summary>
	public abstract void Lerp(SplineNodeData a, SplineNodeData b, float alpha);
}
