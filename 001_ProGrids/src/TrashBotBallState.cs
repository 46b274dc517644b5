/*
 * Handles the tumbling state after a hit: the bot becomes a free rigidbody with its agent, legs,
 * arms and IK switched off. Once the recover time has passed and ground is below it, the bot
 * replants its legs, returns to kinematic, waits to reach the navmesh and moves to the eat state.
 */
using System.Collections;
using RootMotion.FinalIK;
using UnityEngine;

public class TrashBotBallState : TrashBotPhysicsState
{
	private float _hitTime;
	
	private Coroutine _recoverRoutine;
	
	public override void Enter(PhysicsStateParams inParams)
	{
		base.Enter(inParams);
		
		// This marks the start of the recover-time countdown that Tick checks.
		_hitTime = Time.time;
		
		GetNavAgent().enabled = false;
		GetBot().rigidbody.isKinematic = false;
		GetBot().animator.SetFloat("Lean", 0);

		GetLegs().KillStepRoutines();
		GetLegs().enabled = false;
		if (GetLegs().GetExtended())
			GetLegs().ExtendArms(false);
		
		for (int i = 0; i < GetLegs().GetLegData().Length; i++)
		{
			TrashBotLegController.LegData leg = GetLegs().GetLegData()[i];
			// Each foot is placed halfway between the body centre and its rest offset, shifted one
			// unit down along the bot's up, then solved once before IK is disabled, so the legs
			// stay posed while the body rolls.
			leg.ik.solver.IKPosition = GetBot().transform.position + (GetBot().transform.TransformVector(leg.initOffset) - GetBot().transform.up) / 2;
			leg.ik.solver.Update();
			leg.ik.enabled = false;
		}
	}

	public override void Tick()
	{
		base.Tick();
		
		if (Time.time > _hitTime + GetBot().GetHitRecoverTime())
		{
			// This is set once and cleared only in Exit, so each stay in this state starts at most
			// one recovery.
			if (_recoverRoutine == null)
			{
				int numHits = Physics.RaycastNonAlloc(GetCritter().GetGroundRayStartPos(), -Vector3.up, _groundCheckHits, GetBot().GetGroundCheckDistance(), GetBot().GetGroundCheckLayer(), QueryTriggerInteraction.Ignore);
				
				if (numHits > 0)
				{
					_recoverRoutine = StartCoroutine(RecoverRoutine());
				}
			}
		}
	}

	private IEnumerator RecoverRoutine()
	{
		GetLegs().ExtendArms(true);
		
		for (int i = 0; i < GetLegs().GetLegData().Length; i++)
		{
			TrashBotLegController.LegData leg = GetLegs().GetLegData()[i];
			leg.ik.enabled = true;
			Vector3 targetPos = GetBot().transform.TransformDirection(leg.initOffset);
			// Split the difference for a smoother ground plant
			targetPos = Vector3.Lerp(targetPos, Vector3.down, 0.75f);
			leg.stepRoutine = GetLegs().StartCoroutine(GetLegs().StepRoutine(leg, targetPos));
		}
		
		GetCritter().rigidbody.isKinematic = true;
		_getOnNavMeshRoutine = StartCoroutine(EnsureOnNavMesh());
		yield return _getOnNavMeshRoutine;
		
		// The eat state falls back to wandering when it finds no target.
		GetPhysics().ChangeState(PhysicsStateType.TrashBotEatGarbage);
	}

	public override void Exit()
	{
		base.Exit();
		if (!GetLegs().GetExtended())
			GetLegs().ExtendArms(true);
		
		if (_recoverRoutine != null)
		{
			StopCoroutine(_recoverRoutine);
			_recoverRoutine = null;
		}
	}
}
