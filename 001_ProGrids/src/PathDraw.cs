/*
 * Draws the navmesh path between two assigned transforms as editor gizmos. Both ends are snapped
 * to the nearest navmesh point, a path is calculated, and its corners are joined by lines shading
 * from red to green.
 */
using UnityEngine;
using UnityEngine.AI;

public class PathDraw : EvreNix {
	[SerializeField] private Transform _pathStart;
	[SerializeField] private Transform _pathEnd;
	private NavMeshPath _navMeshPath;
	private Vector3[] _navMeshCorners;
	private int _numCorners;
	private NavMeshHit _navMeshHit = new NavMeshHit();

	private void OnDrawGizmos () {
		if (_pathStart == null || _pathEnd == null) return;
		if (_navMeshPath == null) {
			_navMeshPath = new NavMeshPath();
		}

		// This corner buffer bounds how many corners GetCornersNonAlloc can write.
		if (_navMeshCorners == null || _navMeshCorners.Length < 100) {
			_navMeshCorners = new Vector3[100];
		}

		Gizmos.DrawSphere(_pathStart.position, 0.1f);
		Gizmos.DrawSphere(_pathEnd.position, 0.1f);
		Vector3 pathStartPos = _pathStart.position;
		if (NavMesh.SamplePosition(pathStartPos, out _navMeshHit, Mathf.Infinity, NavMesh.AllAreas)) {
			pathStartPos = _navMeshHit.position;
			Vector3 pathEndPos = _pathEnd.position;
			if (NavMesh.SamplePosition(pathEndPos, out _navMeshHit, Mathf.Infinity, NavMesh.AllAreas)) {
				pathEndPos = _navMeshHit.position;
				if (NavMesh.CalculatePath(pathStartPos, pathEndPos, NavMesh.AllAreas, _navMeshPath)) {
					_numCorners = _navMeshPath.GetCornersNonAlloc(_navMeshCorners);
				} else {
					_numCorners = 0;
				}
			}
		}
		
		// If either end fails to sample, _numCorners keeps its last value and the earlier corners
		// are drawn again.
		for (int i = 1; i < _numCorners; i++) {
			Gizmos.color = Color.Lerp(Color.red, Color.green, (float)i / (float)_numCorners);
			Gizmos.DrawLine(_navMeshCorners[i], _navMeshCorners[i - 1]);
		}
	}
}
