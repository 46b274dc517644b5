// Stand-in for UnityEngine.Joint, ConfigurableJoint and SpringJoint: they hold their settings;
// nothing pulls the bodies together.

namespace UnityEngine
{
	public class Joint : Component
	{
		public Rigidbody connectedBody;
		public Vector3 anchor;
		public Vector3 connectedAnchor;
	}

	public class ConfigurableJoint : Joint
	{
	}

	public class SpringJoint : Joint
	{
		public float spring = 10f;
		public float damper = 0.2f;
	}
}
