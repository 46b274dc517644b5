/*
 * A physics state whose fixed tick feeds zero input into HandleMovement, so the entity gets no
 * steering.
 */
using UnityEngine;

public class DeadState : EntityPhysicsState
{
	public DeadState(EntityPhysics inPhysics)
	{
		this._physics = inPhysics;
	}

    public override void FixedTick()
    {
		this._physics.HandleMovement(Vector2.zero, -1f);
	}
}
