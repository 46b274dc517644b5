/*
 * Runs the bot's approach-and-lunge feeding cycle. Enter takes a target from the params, the bot's
 * current target or the garbage manager. EatRoutine then walks to it on the navmesh, checking
 * every fixed step that it is still reachable. The bot lunges in a sine arc with its body as a
 * trigger, stands back onto the navmesh, reports the eat to the bot and may belch before
 * wandering. Failures lead to the wander or ball state, and Exit undoes the trigger, foot-collider
 * and kinematic changes that a cut-off lunge leaves behind.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;

public class TrashBotEatGarbageState : TrashBotPhysicsState
{
	[SerializeField] private float _lungeHeight = 0.7f;
	[SerializeField] private float _lungeStandTime = 0.4f;
	[SerializeField] [FormerlySerializedAs("_eatCooldownTime")] private float _lungeCooldownTime = 2;
	[SerializeField] private float _belchChance = 0.15f;
	
	[SerializeField] [Header("Lunge")] private AnimationClip _lungeAnim;
	private float _lastLungeTime;
	[SerializeField] [Header("Belch")] private AnimationClip _belchAnim;
	[SerializeField] private ParticleSystem _eatVFX;

	private Coroutine _eatRoutine;
	private Coroutine _lungeRoutine;
	private Coroutine _standRoutine;
	private WaitForSeconds _waitForBelchTime;
	
	private bool _didEat;

	public float GetLungeHeight() => _lungeHeight;
	
	public override void Initialize(EntityPhysics inPhysics)
	{
		// This wait is cached once, so each belch reuses the same wait object.
		_waitForBelchTime = new WaitForSeconds(_belchAnim.length);
		base.Initialize(inPhysics);
	}

	public override void Enter(PhysicsStateParams inParams)
	{
		// The target from the params is set before base.Enter runs, so the bot already holds it by
		// the check below.
		var eatParams = inParams as TrashBotEatGarbageParams;
		if (eatParams)
		{
			GetBot().SetEatTarget(eatParams.garbage);
		}
		
		base.Enter(inParams);

		_didEat = false;

		// Without a target, the legs are turned back on and the state hands straight to wandering.
		if (GetBot().GetEatTarget() || TryGetEatTarget())
		{
			_eatRoutine = StartCoroutine(EatRoutine());
		}
		else
		{
			GetLegs().enabled = true;
			GetPhysics().ChangeState(PhysicsStateType.CritterWander);
		}
	}

	private bool TryGetEatTarget()
	{
		// The cooldown only blocks asking for a new target. With 2 seconds and a lunge at time 10,
		// no request is made until after 12, but a target already held is still returned.
		if (Time.time - _lastLungeTime > _lungeCooldownTime && Singleton<GarbageManager>.DoesExist())
		{
			GetBot().SetEatTarget(GarbageManager.GetEatTarget(GetBot()));
		}

		return GetBot().GetEatTarget();
	}

	private IEnumerator EatRoutine()
	{
		// Make sure we're on the navmesh first
		_getOnNavMeshRoutine = StartCoroutine(EnsureOnNavMesh());
		yield return _getOnNavMeshRoutine;

		GetLegs().enabled = true;

		GetNavAgent().SetDestination(GetBot().GetEatTarget().transform.position);
		
		// remainingDistance is not meaningful until the path is computed, so the loop waits first.
		while (GetNavAgent().pathPending)
		{
			yield return _waitForFixedUpdate;
		}

		Garbage eatTarget = GetBot().GetEatTarget();
		while (eatTarget && GetNavAgent().remainingDistance > GetNavAgent().stoppingDistance)
		{
			GetNavAgent().SetDestination(eatTarget.transform.position);
			yield return _waitForFixedUpdate;

			// The target is followed again each fixed step. If it is destroyed, deactivated or has
			// something above it, it is released and the bot wanders.
			if (eatTarget && eatTarget.gameObject.activeInHierarchy && !GetBot().IsLungeBlocked(eatTarget)) continue;
			
			GetBot().SetEatTarget(null);
			GetLegs().enabled = true;
			GetPhysics().ChangeState(PhysicsStateType.CritterWander);
			yield break;
		}

		// A null target, or one more than 5 units away at this point, means the approach failed,
		// and the bot drops into the ball state.
		if (eatTarget == null || Vector3.Distance(GetPhysics().transform.position, eatTarget.transform.position) > 5)
		{
			GetPhysics().ChangeState(PhysicsStateType.CritterBall);
			yield break;
		}

		// The legs and agent are off during the lunge so that only this state moves the rigidbody.
		GetLegs().KillStepRoutines();
		GetLegs().enabled = false;
		GetNavAgent().enabled = false;

		_lungeRoutine = StartCoroutine(LungeRoutine());
		yield return _lungeRoutine;
		
		_standRoutine = StartCoroutine(StandFromLungeRoutine());
		yield return _standRoutine;

		GetBot().collider.isTrigger = false;
		// FinishEat returns the growth coroutine to wait on, or null on the burst eat, where the
		// explode state is entered.
		if (_didEat)
			yield return GetBot().FinishEat();
		
		_getOnNavMeshRoutine = StartCoroutine(EnsureOnNavMesh());
		yield return _getOnNavMeshRoutine;
		
		GetLegs().enabled = true;
		GetNavAgent().enabled = true;
		
		// With the default 0.15, about one eat in seven ends with a belch and a wait for the
		// clip's length.
		if (Random.value < _belchChance)
		{
			GetBot().animator.Play("Belch");
			GameSounds.PostEvent(GameSound.SFX_Misc_TrashBotBelch, gameObject);
			yield return _waitForBelchTime;
		}

		GetLegs().enabled = true;
		GetPhysics().ChangeState(PhysicsStateType.CritterWander);
	}

	private IEnumerator LungeRoutine()
	{
		Vector3 startPos = GetBot().transform.position;
		Vector3 endPos = GetBot().GetEatTarget().transform.position;
		
		Vector3 startForward = GetBot().transform.forward;
		var toGarbage = (GetBot().GetEatTarget().transform.position - GetBot().transform.position).normalized;
		// Blending 70 percent toward straight down makes the bot face nose-down at the garbage by
		// the end.
		Vector3 endForward = Vector3.Lerp(toGarbage, Vector3.down, 0.7f);
		
		GetBot().collider.isTrigger = true;
		GetBot().animator.Play("Lunge");

		Garbage eatTarget = GetBot().GetEatTarget();
		GetPhysics().SetFootCollidersActive(false);

		float timer = 0;
		while (timer < _lungeAnim.length)
		{
			timer += Time.fixedDeltaTime;
			float alpha = timer / _lungeAnim.length;

			eatTarget = GetBot().GetEatTarget();
			if (eatTarget && eatTarget.gameObject.activeInHierarchy)
			{
				// Garbage moving faster than 0.7 or off the ground is released. endPos and
				// endForward then keep their last values, and the lunge finishes without eating.
				if (eatTarget.rigidbody.velocity.magnitude > 0.7f || !eatTarget.IsGrounded())
				{
					GetBot().SetEatTarget(null);
				}
				else
				{
					// Freeze the garbage at the very end
					if (timer > _lungeAnim.length * 0.75f)
					{
						eatTarget.rigidbody.isKinematic = true;
					}
					
					endPos = eatTarget.transform.position;
					toGarbage = (eatTarget.transform.position - GetBot().transform.position).normalized;
					endForward = Vector3.Lerp(toGarbage, Vector3.down, 0.7f);
				}
			}

			Vector3 forward = Vector3.Lerp(startForward, endForward, alpha);
			GetBot().rigidbody.rotation = Quaternion.LookRotation(forward, Vector3.up);

			Vector3 lungePos = Vector3.Lerp(startPos, endPos, alpha);
			// The sine adds an arc that is 0 at both ends and _lungeHeight in the middle, for
			// example 0.7 above the straight line at alpha 0.5.
			lungePos += Vector3.up * Mathf.Sin(Mathf.PI * alpha) * _lungeHeight;
			GetBot().rigidbody.position = lungePos;

			int legNum = 0;
			for (int i = 0; i < GetLegs().GetLegData().Length; i++)
			{
				TrashBotLegController.LegData leg = GetLegs().GetLegData()[i];
				// Pull the feet in towards the body slightly
				Vector3 offset = GetBot().transform.forward;
				// Integer halving splits the legs. With 4 legs, legs 0 and 1 get a backward offset
				// and legs 2 and 3 a forward one; with 3 legs, only leg 0 goes backward. Each
				// target moves Time.fixedDeltaTime * 8 of the way per step, about 0.16 at 0.02 s.
				offset *= legNum < GetLegs().GetNumLegs() / 2 ? -1 : 1;
				leg.targetPos = Vector3.Lerp(leg.targetPos, leg.ik.transform.position + offset, Time.fixedDeltaTime * 8);
				leg.ik.solver.IKPosition = leg.targetPos;
				legNum++;
			}
			
			yield return _waitForFixedUpdate;
		}
		
		GetPhysics().SetFootCollidersActive(true);

		// Only a target that is still held and active at the end is eaten, and the lunge time
		// recorded here feeds the cooldown in TryGetEatTarget.
		if (eatTarget && eatTarget.gameObject.activeInHierarchy)
		{
			GameSounds.PostEvent(GameSound.SFX_Misc_TrashBotChomp, gameObject);
			_eatVFX.Spawn(ObjectPool.instance.transform, eatTarget.transform.position);
			eatTarget.Kill();
			_lastLungeTime = Time.time;
			_didEat = true;
		}

		_lungeRoutine = null;
	}

	private IEnumerator StandFromLungeRoutine()
	{
		for (int i = 0; i < GetLegs().GetLegData().Length; i++)
		{
			TrashBotLegController.LegData leg = GetLegs().GetLegData()[i];
			
			// Split the difference for a smoother ground plant
			Vector3 targetPos = GetBot().transform.TransformDirection(leg.initOffset);
			targetPos = Vector3.Lerp(targetPos, Vector3.down, 0.6f);
			
			leg.stepRoutine = GetLegs().StartCoroutine(GetLegs().StepRoutine(leg, targetPos));
		}

		Vector3 startPos = GetBot().transform.position;
		Vector3 endPos = GetBot().transform.position;
		// The body lands on the nearest navmesh point raised by the agent base offset, or stays
		// put when no point is within the attach distance.
		if (NavMesh.SamplePosition(GetBot().transform.position, out _navHit, GetBot().GetMaxNavMeshAttachDist(), 1))
		{
			endPos = _navHit.position + Vector3.up * GetNavAgent().baseOffset;
		}

		Quaternion startRot = GetBot().transform.rotation;
		// Writing the zero X angle only serves to read endRot. The first loop step overwrites the
		// rotation with a slerp from startRot.
		GetBot().transform.eulerAngles = GetBot().transform.eulerAngles.SetX(0);
		Quaternion endRot = GetBot().transform.rotation;
		
		float timer = 0;
		while (timer < _lungeStandTime)
		{
			timer += Time.fixedDeltaTime;
			float alpha = timer / _lungeStandTime;

			Vector3 newPos = Vector3.Lerp(startPos, endPos, alpha);
			Quaternion newRot = Quaternion.Slerp(startRot, endRot, alpha);
			GetBot().transform.SetPositionAndRotation(newPos, newRot);
			
			yield return _waitForFixedUpdate;
		}

		_standRoutine = null;
	}

	public override void TriggerEnter(Collider collider)
	{
		base.TriggerEnter(collider);

		// The body collider is a trigger during the lunge, so a player rigidbody touching it
		// knocks the bot into the ball state.
		if (collider.attachedRigidbody)
		{
			var player = PlayerManager.GetRigidbodyOwner(collider.attachedRigidbody);
			if (player != null)
			{
				GetBot().OnHit();
			}
		}
	}

	public override void Exit()
	{
		base.Exit();
		
		// These resets run even when a state change cuts the routines short, so no trigger
		// collider, disabled feet or kinematic garbage is left behind.
		GetBot().collider.isTrigger = false;
		GetPhysics().SetFootCollidersActive(true);

		Garbage eatTarget = GetBot().GetEatTarget();
		if (eatTarget)
			eatTarget.rigidbody.isKinematic = false;

		if (_eatRoutine != null)
			StopCoroutine(_eatRoutine);
		if (_lungeRoutine != null)
			StopCoroutine(_lungeRoutine);
		if (_standRoutine != null)
			StopCoroutine(_standRoutine);
		
		_eatRoutine = null;
		_lungeRoutine = null;
		_standRoutine = null;
	}
}

/// <summary>
/// Carries a garbage object for the eat state's Enter to adopt as the target.
/// </summary>
public class TrashBotEatGarbageParams : PhysicsStateParams
{
	public Garbage garbage;

	public TrashBotEatGarbageParams(Garbage inGarbage)
	{
		garbage = inGarbage;
	}
}
