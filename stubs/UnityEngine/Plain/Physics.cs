// Stand-in for UnityEngine.Physics and its value types (RaycastHit, ContactPoint, Collision,
// PhysicMaterial, ForceMode, QueryTriggerInteraction, RigidbodyConstraints): no physics world
// exists here, so every cast and overlap finds nothing but the host's floor (Physics.floor). Collisions and triggers are sent by whoever
// plays the physics part (host or tests) as messages carrying these values.
using System;

namespace UnityEngine
{
	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2
	}

	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezePosition = 14,
		FreezeRotation = 112,
		FreezeAll = 126
	}

	/// <summary>A surface material asset (nothing reads its values here).</summary>
	public class PhysicMaterial : Object
	{
		public PhysicMaterial() { }
	}

	/// <summary>What a ray or sweep hit; built by the host or tests, or by a ray that reaches the floor.</summary>
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Vector2 textureCoord { get; set; }
		public Vector2 lightmapCoord { get; set; }
		public Collider collider { get; set; }
		public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
		public Transform transform => Physics.BodyOrColliderTransform(collider);
	}

	/// <summary>One contact of a collision.</summary>
	public struct ContactPoint
	{
		public ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider, float separation = 0f)
		{
			this.point = point;
			this.normal = normal;
			this.thisCollider = thisCollider;
			this.otherCollider = otherCollider;
			this.separation = separation;
		}

		public Vector3 point { get; }
		public Vector3 normal { get; }
		public Collider thisCollider { get; }
		public Collider otherCollider { get; }
		public float separation { get; }
	}

	/// <summary>The collision handed to OnCollisionEnter/Stay/Exit; the sender fills it in.</summary>
	public class Collision
	{
		public Collision() { }

		public Collision(Collider collider, Vector3 relativeVelocity, params ContactPoint[] contacts)
		{
			this.collider = collider;
			this.relativeVelocity = relativeVelocity;
			this.contacts = contacts ?? new ContactPoint[0];
		}

		/// <summary>The other collider.</summary>
		public Collider collider { get; set; }
		public Vector3 relativeVelocity { get; set; }
		public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
		public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
	}

	/// <summary>
	/// Scene queries against a world with no physics bodies: nothing is ever found, except the one flat floor a host
	/// may lay (floor).
	/// </summary>
	public static class Physics
	{
		/// <summary>The transform of the collider's rigidbody, else of the collider (RaycastHit and Collision).</summary>
		internal static Transform BodyOrColliderTransform(Collider collider)
		{
			if (collider == null)
				return null;
			Rigidbody body = collider.attachedRigidbody;
			return body != null ? body.transform : collider.transform;
		}

		public const int DefaultRaycastLayers = ~(1 << 2);
		public const int AllLayers = ~0;

		/// <summary>
		/// Host hook: a flat floor at the height of this collider's transform, the only body in the world. While it is
		/// set and alive, a downward ray cast from at or above that height, within its length, hits it; every
		/// other query still finds nothing. It goes with its scene.
		/// </summary>
		public static Collider floor;

		/// <summary>
		/// The floor hit of a downward ray, if the ray reaches it; its texture (and lightmap) coordinate is where the
		/// point lies across the floor's bounds.
		/// </summary>
		static bool HitFloor(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			Vector3 dir = direction.normalized;
			if (floor == null || dir.y >= 0f)
				return false;
			float height = floor.transform.position.y;
			float distance = Mathf.Max(0f, (origin.y - height) / -dir.y);
			if (origin.y < height - 1e-4f || distance > maxDistance)
				return false;
			Vector3 point = origin + dir * distance;
			point.y = height;
			Bounds bounds = floor.bounds;
			var coord = new Vector2((point.x - bounds.min.x) / bounds.size.x, (point.z - bounds.min.z) / bounds.size.z);
			hit = new RaycastHit { point = point, normal = Vector3.up, distance = distance, collider = floor, textureCoord = coord, lightmapCoord = coord };
			return true;
		}

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		/// <summary>Back to the default gravity and no floor (for EngineLoop.Reset).</summary>
		internal static void ResetInternal() { gravity = new Vector3(0f, -9.81f, 0f); floor = null; }

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return HitFloor(origin, direction, maxDistance, out _);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return HitFloor(origin, direction, maxDistance, out hitInfo);
		}

		public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit hit;
			if (results == null || results.Length == 0 || !HitFloor(origin, direction, maxDistance, out hit))
				return 0;
			results[0] = hit;
			return 1;
		}

		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return 0;
		}

		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return 0;
		}

		public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return 0;
		}

		/// <summary>Nothing collides here, so there is no pair to exclude.</summary>
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
		}
	}
}
