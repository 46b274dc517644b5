// Stand-in for UnityEngine.Collider and its shapes (Box, Sphere, Capsule, Mesh) and Collider2D:
// they hold their shape values; bounds are worked out from the shape and the transform.

namespace UnityEngine
{
	public class Collider : Component
	{
		private bool _enabled = true;

		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		public bool isTrigger;
		public PhysicMaterial sharedMaterial;

		public PhysicMaterial material
		{
			get { return sharedMaterial; }
			set { sharedMaterial = value; }
		}

		/// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

		/// <summary>World-space box round the shape.</summary>
		public Bounds bounds => WorldBounds(LocalCenter(), LocalSize());

		protected virtual Vector3 LocalCenter() => Vector3.zero;
		protected virtual Vector3 LocalSize() => Vector3.zero;

		private Bounds WorldBounds(Vector3 localCenter, Vector3 localSize)
		{
			Transform t = transform;
			Vector3 half = localSize * 0.5f;
			Bounds result = new Bounds(t.TransformPoint(localCenter), Vector3.zero);
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = localCenter + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
				result.Encapsulate(t.TransformPoint(corner));
			}
			return result;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		protected override Vector3 LocalCenter() => center;
		protected override Vector3 LocalSize() => size;
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		protected override Vector3 LocalCenter() => center;
		protected override Vector3 LocalSize() => Vector3.one * (radius * 2f);
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		/// <summary>0, 1, 2 = the X, Y, Z axis.</summary>
		public int direction = 1;

		protected override Vector3 LocalCenter() => center;
		protected override Vector3 LocalSize()
		{
			Vector3 size = Vector3.one * (radius * 2f);
			size[direction] = Mathf.Max(height, radius * 2f);
			return size;
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		protected override Vector3 LocalCenter() => sharedMesh != null ? sharedMesh.bounds.center : Vector3.zero;
		protected override Vector3 LocalSize() => sharedMesh != null ? sharedMesh.bounds.size : Vector3.zero;
	}

	/// <summary>2D collider; the game only holds references to it.</summary>
	public class Collider2D : Behaviour
	{
	}
}
