/*
 * Builds a mesh of grass vertices scattered over a circle or rectangle around this object. Each
 * point is dropped onto ground colliders by a downward raycast. Every call clears the lists,
 * rebuilds all vertices and triangles, destroys any previous mesh and assigns the new one to the
 * mesh filter.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class GrassGen : EvreNix
{
	public enum PlacementMode
	{
		Circle,
		Square,
	}

	private MeshFilter _filter;
	[SerializeField] private PlacementMode _mode;
	[SerializeField] private int _numVerts = 300;
	[SerializeField] [HideInInspector] private float _circleRange = 5f;
	[SerializeField] [HideInInspector] private Vector2 _squareRange = Vector2.one;
	[SerializeField] private LayerMask _groundHitLayer = 0;
	private Mesh _mesh;
	private List<int> _tris = new List<int>();
	private List<Vector3> _norms = new List<Vector3>();
	private List<Vector3> _verts = new List<Vector3>();
	private RaycastHit _groundHit = new RaycastHit();

	[ContextMenu("Generate Grass")]
	public void GenerateGrass()
	{
		if (!_filter)
		{
			_filter = GetComponent<MeshFilter>();
		}

		_norms.Clear();
		_verts.Clear();
		_tris.Clear();

		for (var i = 0; i < _numVerts; i++)
		{
			var tries = 0;
			var hit = false;
			Vector3 worldPos;

			do
			{
				worldPos = Vector3.zero;

				switch (_mode)
				{
				case PlacementMode.Circle:
					// Flattening a point from inside the sphere to y = 0 gives a point inside a
					// disc of radius _circleRange.
					worldPos = Random.insideUnitSphere * _circleRange;
					worldPos.y = 0f;
					break;
				case PlacementMode.Square:
					worldPos.x = (Random.value * 2f - 1f) * _squareRange.x;
					worldPos.z = (Random.value * 2f - 1f) * _squareRange.y;
					break;
				}

				// Each sample is cast from one unit above its transformed position, so ground
				// lying at the placement height is still hit.
				if (++tries > 100)
				{
					break;
				}
			} while (!(hit = Physics.Raycast(transform.TransformPoint(worldPos) + Vector3.up, Vector3.down, out _groundHit, Mathf.Infinity, _groundHitLayer, QueryTriggerInteraction.Ignore)));

			// After 100 misses the point stays at its sample position on the local placement plane.
			if (hit)
			{
				// The hit point is turned back into local space because mesh vertices are stored
				// relative to this transform.
				worldPos = transform.InverseTransformPoint(_groundHit.point);
			}
			_verts.Add(worldPos);
			_norms.Add(transform.up);

			// Triangles start at i = 3, and each joins a vertex with the two before it. For
			// example, i = 3 adds (3, 1, 2) and i = 4 adds (4, 2, 3).
			if (i > 2)
			{
				_tris.Add(i);
				_tris.Add(i - 2);
				_tris.Add(i - 1);
			}
		}

		if (_mesh)
		{
			// The old mesh is destroyed before replacement so repeated generation does not leave
			// unused meshes behind.
			DestroyImmediate(_mesh);
		}

		_mesh = new Mesh();
		_mesh.SetVertices(_verts);
		_mesh.SetNormals(_norms);
		_mesh.SetTriangles(_tris, 0);

		if (Application.isPlaying)
		{
			_filter.mesh = _mesh;
		}
		else
		{
			_filter.sharedMesh = _mesh;
		}
	}

	private void OnDrawGizmosSelected()
	{
		// The gizmo matrix flattens the y scale to zero so the wire shape is drawn on the
		// placement plane.
		var trs = Matrix4x4.TRS(transform.position, transform.rotation, (transform.localScale).SetY(0f));
		Gizmos.matrix = trs;

		switch (_mode)
		{
		case PlacementMode.Circle:
			Gizmos.DrawWireSphere(Vector3.zero, _circleRange);
			break;
		case PlacementMode.Square:
			var scale = (Vector3)_squareRange;
			scale.z = _squareRange.y;
			scale.y = 0f;
			Gizmos.DrawWireCube(Vector3.zero, scale * 2f);
			break;
		}
	}
}
