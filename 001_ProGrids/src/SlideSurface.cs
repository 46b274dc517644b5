/*
 * Puts any player that collides with this surface into Slide physics state. Each rigidbody's
 * player physics is looked up once per instance ID and cached. Non-player bodies are cached as
 * null, so later collisions skip the owner lookup.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody), typeof(MeshCollider))]
public class SlideSurface : EvreNix
{
	private Dictionary<int, PlayerPhysics> _idToPlayerPhysicsMap = new Dictionary<int, PlayerPhysics>();

	private void OnCollisionEnter(Collision collision)
	{
		Rigidbody rigidbody = collision.rigidbody;
		if (!rigidbody)
		{
			return;
		}
		PlayerPhysics value = null;
		bool flag = _idToPlayerPhysicsMap.TryGetValue(rigidbody.GetInstanceID(), out value);
		// A miss leaves value null. The null stored for non-players is never replaced.
		if (!flag && !value)
		{
			Player rigidbodyOwner = PlayerManager.GetRigidbodyOwner(rigidbody);
			if ((bool)rigidbodyOwner)
			{
				value = rigidbodyOwner.GetPhysics();
			}
			_idToPlayerPhysicsMap.Add(rigidbody.GetInstanceID(), value);
		}
		if ((bool)value)
		{
			value.ChangeState(PhysicsStateType.Slide);
		}
	}
}
