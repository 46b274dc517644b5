using UnityEngine;

/// <summary>
/// A BezierSpline that carries a TNodeData per node (nodeData[i] belongs to point 3 * i) and
/// blends it along the spline like the position.
/// </summary>
public class AdvSpline<TNodeData> : BezierSpline where TNodeData : SplineNodeData
{
	public TNodeData[] nodeData = new TNodeData[0];

	/// <summary>
	/// The spline's points in local space, handles included.
	/// </summary>
	public Vector3[] GetPoints()
	{
		return _points;
	}

	/// <summary>
	/// Fills result with the node data blended at t: the two nodes around t mixed by the position
	/// between them.
	/// </summary>
	public void InterpNodeData(TNodeData result, float t)
	{
		int node = GetCurveStart(ref t) / 3;
		result.Lerp(nodeData[node], nodeData[node + 1], t);
	}

	/// <summary>
	/// Draws the curve as a line through 20 steps per curve.
	/// </summary>
	protected virtual void OnDrawGizmosSelected()
	{
		int steps = ((_points.Length - 1) / 3) * 20;
		Vector3 previous = GetPoint(0f);
		for (int i = 1; i <= steps; i++)
		{
			Vector3 next = GetPoint(i / (float)steps);
			Gizmos.DrawLine(previous, next);
			previous = next;
		}
	}
}
