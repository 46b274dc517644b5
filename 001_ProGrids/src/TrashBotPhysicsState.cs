/*
 * Base physics state for trash bot behaviours: Initialize caches the bot, its physics and its leg
 * controller for subclasses. Each fixed tick pins the rigidbody to the nav agent's next position
 * while the agent is enabled, and drives the animator's Lean float from how far the bot turned
 * since the last tick.
 */
using UnityEngine;
using UnityEngine.AI;

public class TrashBotPhysicsState : GroundBallCritterPhysicsState
{
	private TrashBot _bot = null;
	private TrashBotPhysics _botPhysics = null;
	private TrashBotLegController _legController = null;

	protected Vector3 _prevRight = Vector3.zero;

	protected TrashBot GetBot()
	{
		return _bot;
	}

	protected TrashBotPhysics GetPhysics()
	{
		return _botPhysics;
	}

	protected TrashBotLegController GetLegs()
	{
		return _legController;
	}

	public override void Initialize(EntityPhysics inPhysics)
	{
		base.Initialize(inPhysics);

		_botPhysics = inPhysics as TrashBotPhysics;
		_bot = inPhysics.GetComponent<TrashBot>();
		_legController = inPhysics.GetComponent<TrashBotLegController>();
	}

	public override void Enter(PhysicsStateParams inParams)
	{
		base.Enter(inParams);

		_prevRight = Vector3.Cross(Vector3.up, transform.forward);
	}

	public override void FixedTick()
	{
		if (GetNavAgent().enabled)
		{
			GetBot().rigidbody.position = GetNavAgent().nextPosition;
		}

		float leanAmount = 0f;
		if (_getOnNavMeshRoutine == null)
		{
			leanAmount = Vector3.Dot(GetBot().transform.forward, _prevRight) * GetBot().GetLeanFactor();
		}

		// Turning right makes the dot positive; with a 0.02 s tick the value moves 10% toward it
		// per tick, and eases toward 0 while _getOnNavMeshRoutine runs.
		leanAmount = Mathf.Lerp(GetBot().animator.GetFloat("Lean"), leanAmount, Time.deltaTime * 5f);
		GetBot().animator.SetFloat("Lean", leanAmount);

		_prevRight = Vector3.Cross(Vector3.up, transform.forward);
	}
}
