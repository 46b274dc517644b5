// Stand-in for GoKit's GoSpline and GoLoopType (global namespace): a path through a list of nodes, either a
// Catmull-Rom curve or straight lines, sampled by fraction of its length. The spline keeps the caller's list, so
// after the caller moves nodes, buildPath() re-reads them.
using System.Collections.Generic;
using UnityEngine;

public enum GoLoopType
{
	Loop,
	PingPong
}

public class GoSpline
{
	/// <summary>Samples per curve segment for the arc-length table.</summary>
	private const int SamplesPerSegment = 32;

	private readonly List<Vector3> _nodes;
	private readonly bool _useStraightLines;
	// _lengths[i] = path length from the start to sample i; sample i lies at segment parameter i / SamplesPerSegment.
	private float[] _lengths = new float[0];

	public GoSpline(List<Vector3> nodes, bool useStraightLines = false)
	{
		_nodes = nodes;
		_useStraightLines = useStraightLines;
	}

	private float PathLength { get { return _lengths.Length > 0 ? _lengths[_lengths.Length - 1] : 0f; } }

	/// <summary>Re-reads the nodes and rebuilds the length table; call after moving nodes.</summary>
	public void buildPath()
	{
		int segments = Mathf.Max(_nodes.Count - 1, 0);
		_lengths = new float[segments * SamplesPerSegment + 1];
		Vector3 previous = _nodes.Count > 0 ? _nodes[0] : Vector3.zero;
		for (int i = 1; i < _lengths.Length; i++)
		{
			Vector3 point = PointOnSegment((i - 1) / SamplesPerSegment, ((i - 1) % SamplesPerSegment + 1) / (float)SamplesPerSegment);
			_lengths[i] = _lengths[i - 1] + Vector3.Distance(previous, point);
			previous = point;
		}
	}

	/// <summary>The point at fraction t (clamped to 0..1) of the path's length, from the first node to the last.</summary>
	public Vector3 getPointOnPath(float t)
	{
		if (_lengths.Length != Mathf.Max(_nodes.Count - 1, 0) * SamplesPerSegment + 1)
		{
			// Never built, or nodes were added or removed since.
			buildPath();
		}
		if (_nodes.Count == 0)
		{
			return Vector3.zero;
		}
		if (_nodes.Count == 1)
		{
			return _nodes[0];
		}
		t = Mathf.Clamp01(t);
		float total = PathLength;
		if (total <= 0f)
		{
			// All nodes coincide: go by parameter instead of length.
			float u = t * (_nodes.Count - 1);
			int seg = Mathf.Min((int)u, _nodes.Count - 2);
			return PointOnSegment(seg, u - seg);
		}
		float target = t * total;
		// Binary search for the sample span holding the target length.
		int lo = 0;
		int hi = _lengths.Length - 1;
		while (hi - lo > 1)
		{
			int mid = (lo + hi) / 2;
			if (_lengths[mid] < target)
			{
				lo = mid;
			}
			else
			{
				hi = mid;
			}
		}
		float span = _lengths[hi] - _lengths[lo];
		float sample = lo + (span > 0f ? (target - _lengths[lo]) / span : 0f);
		int segment = Mathf.Min((int)(sample / SamplesPerSegment), _nodes.Count - 2);
		return PointOnSegment(segment, sample / SamplesPerSegment - segment);
	}

	/// <summary>Point at parameter u (0..1) between node i and node i + 1.</summary>
	private Vector3 PointOnSegment(int i, float u)
	{
		Vector3 p1 = _nodes[i];
		Vector3 p2 = _nodes[i + 1];
		if (_useStraightLines)
		{
			return Vector3.Lerp(p1, p2, u);
		}
		// End segments use a mirrored phantom node so the curve starts and ends on the first and last node.
		Vector3 p0 = i > 0 ? _nodes[i - 1] : p1 * 2f - p2;
		Vector3 p3 = i + 2 < _nodes.Count ? _nodes[i + 2] : p2 * 2f - p1;
		float u2 = u * u;
		float u3 = u2 * u;
		return 0.5f * ((2f * p1) + (-p0 + p2) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (-p0 + 3f * p1 - 3f * p2 + p3) * u3);
	}
}
