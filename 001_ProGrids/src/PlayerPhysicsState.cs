using UnityEngine;

/// <summary>
/// Base of the player's physics states. It hands states their player, physics and input, starts a
/// dash when the dash input asks for one, and feeds the animator from how far the player moved
/// since the last physics step.
/// </summary>
[System.Serializable]
public abstract class PlayerPhysicsState : EntityPhysicsState
{
	private PlayerPhysics _playerPhysics;

	/// <summary>
	/// Where the player stood at the end of the last physics step.
	/// </summary>
	protected Vector3 _prevPos;

	protected PlayerPhysics GetPhysics()
	{
		return _playerPhysics;
	}

	protected Player GetPlayer()
	{
		return _playerPhysics.GetPlayer();
	}

	protected PlayerInput GetInput()
	{
		return GetPlayer().GetInput();
	}

	public override void Initialize(EntityPhysics inPhysics)
	{
		base.Initialize(inPhysics);
		_physics = inPhysics;
		_playerPhysics = inPhysics as PlayerPhysics;
		_prevPos = transform.position;
	}

	public override void Enter(PhysicsStateParams inParams)
	{
		base.Enter(inParams);
		_prevPos = transform.position;
	}

	/// <summary>
	/// Whether PlayerPhysics may tilt the butt upright toward the ground in this state.
	/// </summary>
	public virtual bool CanAlignToGround()
	{
		return true;
	}

	/// <summary>
	/// Switches to the dash state on a dash press, when dashing is allowed and off cooldown. With an
	/// interact trigger in reach the dash button interacts instead: a press starts the interaction,
	/// and letting go ends it (a trigger that fills while held stops filling).
	/// </summary>
	protected void CheckDashInput()
	{
		PlayerManualInput manualInput = GetInput() as PlayerManualInput;
		if (manualInput)
		{
			if (manualInput.IsInteracting() && !manualInput.AnyDashHeld())
			{
				manualInput.SetInteracting(false);
			}

			if (manualInput.HasTargetInteract())
			{
				if (manualInput.AnyDashPressed())
				{
					manualInput.SetInteracting(true);
				}
				return;
			}
		}

		if (!GetInput().AnyDashPressed() || !GetPhysics().canDashLens)
		{
			return;
		}

		PlayerDashState dashState = GetPhysics().GetState<PlayerDashState>();
		if (dashState && !dashState.OnCooldown())
		{
			GetPhysics().ChangeState(PhysicsStateType.Dash);
		}
	}

	/// <summary>
	/// Tells the animator the flat speed as a share of the move speed and whether the player is
	/// grounded, then records the position for the next step.
	/// </summary>
	public override void FixedTick()
	{
		base.FixedTick();

		Animator playerAnimator = GetPlayer().animator;
		if (playerAnimator)
		{
			float stepSpeed = (transform.position - _prevPos).SetY(0f).magnitude / Mathf.Max(Time.fixedDeltaTime, WadeUtils.EPSILON);
			float moveSpeed = GetPhysics().GetEntityVars().moveSpeed * (float)GetPhysics().moveSpeedModLens;
			playerAnimator.SetFloat("moveSpeed", moveSpeed > WadeUtils.EPSILON ? stepSpeed / moveSpeed : 0f);
			playerAnimator.SetBool("isGrounded", GetPhysics().IsGrounded());
			// The pound freezes the animator, so every other state runs it at normal speed.
			playerAnimator.speed = 1f;
		}

		_prevPos = transform.position;
	}
}
