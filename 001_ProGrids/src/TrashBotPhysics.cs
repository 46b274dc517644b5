/*
 * Physics state machine for the bot. It maps the eat, explode, wander and ball state types to the
 * bot's own state components and enters the ball state on enable. It forwards frame and fixed
 * ticks to the current state, and passes collision and trigger events on only while the component
 * is enabled.
 */
using RootMotion.FinalIK;
using UnityEngine;

public class TrashBotPhysics : BallCritterPhysics
{
	[SerializeField] private Collider[] _footColliders;
	
	protected override void Awake()
	{
		base.Awake();
		RegisterState(PhysicsStateType.TrashBotEatGarbage, GetState<TrashBotEatGarbageState>());
		RegisterState(PhysicsStateType.TrashBotExplode, GetState<TrashBotExplodeState>());
		RegisterState(PhysicsStateType.CritterWander, GetState<TrashBotWanderState>());
		RegisterState(PhysicsStateType.CritterBall, GetState<TrashBotBallState>());
	}

	private void OnEnable()
	{
		ChangeState(PhysicsStateType.CritterBall);
	}
	
	protected override void Update()
	{
		_currentState.Tick();
	}

	/// <summary>
	/// The state's fixed tick runs before the base physics step.
	/// </summary>
	protected override void FixedUpdate()
	{
		_currentState.FixedTick();
		base.FixedUpdate();
	}

	public void SetFootCollidersActive(bool setActive)
	{
		for (int i = 0; i < _footColliders.Length; i++)
		{
			_footColliders[i].enabled = setActive;
		}
	}

	protected override void OnCollisionEnter(Collision collision)
	{
		if (!enabled) return;
		// Only collision enter also reaches the base handler, while the other callbacks go
		// straight to the state.
		base.OnCollisionEnter(collision);
		_currentState.CollisionEnter(collision);
	}

	protected override void OnCollisionExit(Collision collision)
	{
		if (!enabled) return;
		_currentState.CollisionExit(collision);
	}

	protected override void OnTriggerEnter(Collider collider)
	{
		if (!enabled) return;
		_currentState.TriggerEnter(collider);
	}

	protected override void OnTriggerExit(Collider collider)
	{
		if (!enabled) return;
		_currentState.TriggerExit(collider);
	}
}
