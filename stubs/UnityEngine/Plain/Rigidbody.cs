// Stand-in for UnityEngine.Rigidbody and UnityEngine.Rigidbody2D: a body that holds its values.
// No simulation runs; forces change the held velocity at once by what one physics step would
// give, and position/rotation (set or MovePosition) move the transform.

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		private Vector3 _velocity;
		private Vector3 _angularVelocity;
		private bool _sleeping;

		public float mass = 1f;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		public bool detectCollisions = true;
		public RigidbodyConstraints constraints;
		public Vector3 centerOfMass;

		public Vector3 velocity
		{
			get { return _velocity; }
			set { _velocity = value; _sleeping = false; }
		}

		public Vector3 angularVelocity
		{
			get { return _angularVelocity; }
			set { _angularVelocity = value; _sleeping = false; }
		}

		public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public void MovePosition(Vector3 position) { transform.position = position; }

		public void Sleep() { _sleeping = true; }
		public bool IsSleeping() => _sleeping;

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic)
				return;
			velocity += VelocityChange(force, mode);
		}

		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic)
				return;
			angularVelocity += VelocityChange(torque, mode);
		}

		public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);

		/// <summary>A force off the centre of mass also adds the torque of its lever arm.</summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		private Vector3 VelocityChange(Vector3 amount, ForceMode mode)
		{
			float invMass = mass > 0f ? 1f / mass : 0f;
			switch (mode)
			{
				case ForceMode.Force: return amount * (invMass * Time.fixedDeltaTime);
				case ForceMode.Acceleration: return amount * Time.fixedDeltaTime;
				case ForceMode.Impulse: return amount * invMass;
				default: return amount;
			}
		}
	}

	/// <summary>2D body; the game only holds references to it.</summary>
	public class Rigidbody2D : Component
	{
	}
}
