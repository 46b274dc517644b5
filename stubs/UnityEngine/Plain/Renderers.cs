// Stand-in for UnityEngine.Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer, LineRenderer,
// ParticleSystemRenderer), LODGroup/LOD and UnityEngine.Rendering's ShadowCastingMode and
// LightProbeUsage: renderers hold their materials and settings and draw nothing; one counts as visible where the
// main camera looks.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
		TwoSided = 2,
		ShadowsOnly = 3
	}

	public enum LightProbeUsage
	{
		Off = 0,
		BlendProbes = 1,
		UseProxyVolume = 2,
		CustomProvided = 4
	}
}

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] _sharedMaterials = new Material[0];
		/// <summary>Which materials are this renderer's own copies; a clone starts with none.</summary>
		[System.NonSerialized]
		private bool[] _instanced = new bool[0];
		private readonly MaterialPropertyBlock _propertyBlock = new MaterialPropertyBlock();
		private bool _enabled = true;

		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
		public Rendering.LightProbeUsage lightProbeUsage = Rendering.LightProbeUsage.BlendProbes;
		public int lightmapIndex = -1;

		/// <summary>
		/// Seen by the main camera: the renderer is on, its object active, and its position in front of the camera and
		/// inside its viewport.
		/// </summary>
		public bool isVisible
		{
			get
			{
				Camera camera = Camera.main;
				if (!enabled || !gameObject.activeInHierarchy || camera == null)
					return false;
				Vector3 viewport = camera.WorldToViewportPoint(transform.position);
				return viewport.z > 0f && viewport.x >= 0f && viewport.x <= 1f && viewport.y >= 0f && viewport.y <= 1f;
			}
		}

		public Material sharedMaterial
		{
			get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
			set
			{
				if (_sharedMaterials.Length == 0)
					sharedMaterials = new[] { value };
				else
				{
					_sharedMaterials[0] = value;
					if (_instanced != null && _instanced.Length > 0)
						_instanced[0] = false;
				}
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])_sharedMaterials.Clone(); }
			set
			{
				_sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
				_instanced = new bool[_sharedMaterials.Length];
			}
		}

		/// <summary>This renderer's own first material: the shared one is copied on first use, as Unity does.</summary>
		public Material material
		{
			get
			{
				if (_sharedMaterials.Length == 0)
					return null;
				Instance(0);
				return _sharedMaterials[0];
			}
			set { sharedMaterial = value; }
		}

		/// <summary>This renderer's own materials, each copied on first use.</summary>
		public Material[] materials
		{
			get
			{
				for (int i = 0; i < _sharedMaterials.Length; i++)
					Instance(i);
				return (Material[])_sharedMaterials.Clone();
			}
			set { sharedMaterials = value; }
		}

		private void Instance(int index)
		{
			if (_instanced == null || _instanced.Length != _sharedMaterials.Length)
				_instanced = new bool[_sharedMaterials.Length];
			if (_instanced[index] || _sharedMaterials[index] == null)
				return;
			Material copy = new Material(_sharedMaterials[index]);
			copy.name = _sharedMaterials[index].name + " (Instance)";
			_sharedMaterials[index] = copy;
			_instanced[index] = true;
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			_propertyBlock.Clear();
			if (properties != null)
				properties.properties.CopyTo(_propertyBlock.properties);
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.Clear();
			_propertyBlock.properties.CopyTo(dest.properties);
		}

		/// <summary>World box round the mesh on this object (a point at the position when there is none).</summary>
		public Bounds bounds
		{
			get
			{
				Mesh mesh = LocalMesh();
				Transform t = transform;
				if (mesh == null)
					return new Bounds(t.position, Vector3.zero);
				Bounds local = mesh.bounds;
				Bounds result = new Bounds(t.TransformPoint(local.center), Vector3.zero);
				Vector3 e = local.extents;
				for (int i = 0; i < 8; i++)
					result.Encapsulate(t.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				return result;
			}
		}

		internal virtual Mesh LocalMesh()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter != null ? filter.sharedMesh : null;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		private readonly ValueTable<int, float> _blendShapeWeights = new ValueTable<int, float>();

		public Mesh sharedMesh;

		/// <summary>Weight (0..100) of the mesh's blend shape at that index; 0 unless set.</summary>
		public float GetBlendShapeWeight(int index) => _blendShapeWeights.TryGetValue(index, out float weight) ? weight : 0f;
		public void SetBlendShapeWeight(int index, float value) { _blendShapeWeights[index] = value; }

		/// <summary>Copies the mesh in its bind pose (no bones move here) into <paramref name="mesh"/>.</summary>
		public void BakeMesh(Mesh mesh)
		{
			mesh.Clear();
			if (sharedMesh != null)
				mesh.CopyFrom(sharedMesh);
		}

		internal override Mesh LocalMesh() => sharedMesh;
	}

	public class LineRenderer : Renderer
	{
		private Vector3[] _positions = new Vector3[0];

		public int positionCount
		{
			get { return _positions.Length; }
			set
			{
				Vector3[] resized = new Vector3[Mathf.Max(0, value)];
				System.Array.Copy(_positions, resized, Mathf.Min(_positions.Length, resized.Length));
				_positions = resized;
			}
		}

		/// <summary>Sets as many positions as fit within positionCount.</summary>
		public void SetPositions(Vector3[] positions)
		{
			System.Array.Copy(positions, _positions, Mathf.Min(positions.Length, _positions.Length));
		}
	}

	public class ParticleSystemRenderer : Renderer
	{
		public float lengthScale = 2f;
	}

	public struct LOD
	{
		public Renderer[] renderers;
	}

	public class LODGroup : Component
	{
		private LOD[] _lods = new LOD[0];

		public LOD[] GetLODs() => (LOD[])_lods.Clone();
	}
}
