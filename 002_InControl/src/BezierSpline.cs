using UnityEngine;

/// <summary>
/// A chain of cubic Bezier curves through local-space points: point 0 starts the first curve,
/// each curve adds two handles and an end point (so there are 3 * curves + 1 points, every third
/// one a node), and each curve starts where the last one ended. t runs from 0 at the start of the
/// spline to 1 at its end, spread evenly over the curves. Results are in world space.
/// </summary>
public class BezierSpline : MonoBehaviour
{
	[SerializeField] protected Vector3[] _points = new Vector3[]
	{
		new Vector3(1f, 0f, 0f),
		new Vector3(2f, 0f, 0f),
		new Vector3(3f, 0f, 0f),
		new Vector3(4f, 0f, 0f)
	};
	/// <summary>
	/// Set on a spline whose last point is placed on its first, so that walking past t = 1 may go
	/// on from t = 0.
	/// </summary>
	[SerializeField] private bool _loop;

	private const int NearestSamplesPerCurve = 50;

	public bool Loop
	{
		get { return _loop; }
	}

	public Vector3 GetPoint(float t)
	{
		int i = GetCurveStart(ref t);
		float u = 1f - t;
		Vector3 localPoint =
			u * u * u * _points[i] +
			3f * u * u * t * _points[i + 1] +
			3f * u * t * t * _points[i + 2] +
			t * t * t * _points[i + 3];
		return transform.TransformPoint(localPoint);
	}

	/// <summary>
	/// The rate of change of the world position with the curve's own t.
	/// </summary>
	public Vector3 GetVelocity(float t)
	{
		int i = GetCurveStart(ref t);
		float u = 1f - t;
		Vector3 localDerivative =
			3f * u * u * (_points[i + 1] - _points[i]) +
			6f * u * t * (_points[i + 2] - _points[i + 1]) +
			3f * t * t * (_points[i + 3] - _points[i + 2]);
		return transform.TransformPoint(localDerivative) - transform.position;
	}

	public Vector3 GetDirection(float t)
	{
		return GetVelocity(t).normalized;
	}

	/// <summary>
	/// The t of the point on the spline nearest to a world position: the best of 50 samples per
	/// curve, then narrowed down around it.
	/// </summary>
	public float GetNearestAlpha(Vector3 position)
	{
		int curveCount = (_points.Length - 1) / 3;
		int samples = curveCount * NearestSamplesPerCurve;
		float bestT = 0f;
		float bestSqrDistance = float.PositiveInfinity;
		for (int i = 0; i <= samples; i++)
		{
			float t = i / (float)samples;
			float sqrDistance = (GetPoint(t) - position).sqrMagnitude;
			if (sqrDistance < bestSqrDistance)
			{
				bestT = t;
				bestSqrDistance = sqrDistance;
			}
		}

		// Halving steps on either side of the best sample.
		float step = 1f / samples;
		for (int i = 0; i < 16; i++)
		{
			step *= 0.5f;
			float lowerT = Mathf.Clamp01(bestT - step);
			float upperT = Mathf.Clamp01(bestT + step);
			float lowerSqrDistance = (GetPoint(lowerT) - position).sqrMagnitude;
			float upperSqrDistance = (GetPoint(upperT) - position).sqrMagnitude;
			if (lowerSqrDistance < bestSqrDistance)
			{
				bestT = lowerT;
				bestSqrDistance = lowerSqrDistance;
			}
			if (upperSqrDistance < bestSqrDistance)
			{
				bestT = upperT;
				bestSqrDistance = upperSqrDistance;
			}
		}

		return bestT;
	}

	/// <summary>
	/// Turns the spline's t (clamped to [0, 1]) into the index of the first point of its curve,
	/// and t into the position on that curve. t = 1 is the end of the last curve.
	/// </summary>
	protected int GetCurveStart(ref float t)
	{
		int curveCount = (_points.Length - 1) / 3;
		t = Mathf.Clamp01(t);
		if (t >= 1f)
		{
			t = 1f;
			return (curveCount - 1) * 3;
		}

		t *= curveCount;
		int curve = (int)t;
		t -= curve;
		return curve * 3;
	}
}
