/*
 * Base for physics states, with empty virtual hooks for setup, entry, exit, ticks and the
 * collision and trigger events that EntityPhysics forwards. Subclasses override only what they
 * need.
 */
using UnityEngine;

[System.Serializable]
public abstract class PhysicsStateBase : EvreNix
{
	public virtual void Initialize(EntityPhysics inPhysics)
	{
	}

	public virtual void Enter(PhysicsStateParams inParams)
	{
	}
	
	public virtual void Tick()
	{
	}

	public virtual void FixedTick()
	{
	}

	public virtual void CollisionEnter(Collision collision)
	{
	}

	public virtual void CollisionExit(Collision collision)
	{
	}

	public virtual void TriggerEnter(Collider collider)
	{
	}

	public virtual void TriggerExit(Collider collider)
	{
	}

	public virtual void Exit()
	{
	}

	private void OnDisable()
	{
		// Stops coroutines this state started when it is disabled.
		StopAllCoroutines();
	}
}
