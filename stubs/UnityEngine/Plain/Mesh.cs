// Stand-in for UnityEngine.Mesh, MeshFilter and CombineInstance: meshes hold their vertex data
// (bounds worked out from the vertices, combining done for real); nothing is uploaded or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public int subMeshIndex { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public class Mesh : Object
	{
		private Vector3[] _vertices = new Vector3[0];
		private Vector3[] _normals = new Vector3[0];
		private List<int[]> _subMeshes = new List<int[]> { new int[0] };
		private Bounds _bounds;
		private List<string> _blendShapeNames = new List<string>();

		public Vector3[] vertices
		{
			get { return (Vector3[])_vertices.Clone(); }
			set { _vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])_normals.Clone(); }
			set { _normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}

		/// <summary>All sub-meshes' triangles, one after another.</summary>
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] sub in _subMeshes)
					all.AddRange(sub);
				return all.ToArray();
			}
			set { _subMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] }; }
		}
		public Bounds bounds { get { return _bounds; } set { _bounds = value; } }
		/// <summary>
		/// Nothing in this stub adds blend shapes, so this is 0 for every mesh, unlike Unity.
		/// </summary>
		public int blendShapeCount => _blendShapeNames.Count;

		public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
		public void SetNormals(List<Vector3> inNormals) { normals = inNormals.ToArray(); }

		public void SetTriangles(List<int> inTriangles, int submesh)
		{
			// A sub-mesh index past the end appends empty sub-meshes here, where Unity reports an
			// error unless subMeshCount was raised first.
			while (_subMeshes.Count <= submesh)
				_subMeshes.Add(new int[0]);
			_subMeshes[submesh] = inTriangles.ToArray();
		}

		public int[] GetTriangles(int submesh) => (int[])_subMeshes[submesh].Clone();

		public void Clear()
		{
			_vertices = new Vector3[0];
			_normals = new Vector3[0];
			_subMeshes = new List<int[]> { new int[0] };
			_bounds = new Bounds();
			_blendShapeNames = new List<string>();
		}

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0)
			{
				_bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(_vertices[0], Vector3.zero);
			for (int i = 1; i < _vertices.Length; i++)
				b.Encapsulate(_vertices[i]);
			_bounds = b;
		}

		/// <summary>Merges the given meshes, each moved by its matrix, into this one as one sub-mesh.</summary>
		public void CombineMeshes(CombineInstance[] combine)
		{
			List<Vector3> verts = new List<Vector3>();
			List<Vector3> norms = new List<Vector3>();
			List<int> tris = new List<int>();
			foreach (CombineInstance ci in combine)
			{
				if (ci.mesh == null)
					continue;
				int offset = verts.Count;
				Matrix4x4 m = ci.transform;
				foreach (Vector3 v in ci.mesh._vertices)
					verts.Add(m.MultiplyPoint3x4(v));
				foreach (Vector3 n in ci.mesh._normals)
					norms.Add(m.MultiplyVector(n).normalized);
				foreach (int index in ci.mesh.GetTriangles(ci.subMeshIndex))
					tris.Add(index + offset);
			}
			Clear();
			vertices = verts.ToArray();
			// Only positions, normals and triangles are merged. Normals are kept only if their
			// total matches the vertex count. Unity also merges UVs, colours and tangents.
			if (norms.Count == verts.Count)
				normals = norms.ToArray();
			triangles = tris.ToArray();
		}

		internal void CopyFrom(Mesh source)
		{
			_vertices = (Vector3[])source._vertices.Clone();
			_normals = (Vector3[])source._normals.Clone();
			_subMeshes = new List<int[]>();
			foreach (int[] sub in source._subMeshes)
				_subMeshes.Add((int[])sub.Clone());
			_bounds = source._bounds;
			_blendShapeNames = new List<string>(source._blendShapeNames);
		}
	}

	public class MeshFilter : Component
	{
		private Mesh _mesh;
		/// <summary>Whether _mesh is this filter's own copy; a clone starts sharing it.</summary>
		[System.NonSerialized]
		private bool _meshIsOwnCopy;

		public Mesh sharedMesh
		{
			get { return _mesh; }
			set { _mesh = value; _meshIsOwnCopy = false; }
		}

		/// <summary>This filter's own mesh: the shared mesh is copied on first use, as Unity does.</summary>
		public Mesh mesh
		{
			get
			{
				if (!_meshIsOwnCopy)
				{
					Mesh copy = new Mesh();
					if (_mesh != null)
					{
						copy.CopyFrom(_mesh);
						copy.name = _mesh.name + " Instance";
					}
					_mesh = copy;
					_meshIsOwnCopy = true;
				}
				return _mesh;
			}
			set { _mesh = value; _meshIsOwnCopy = true; }
		}
	}
}
