using UnityEngine;

/// <summary>
/// In the air: gravity pulls, the stick steers at the reduced air speed, holding jump right after
/// a jump lifts the player higher, a late jump is still allowed just after leaving a ledge, a new
/// jump press in mid-air starts a pound and a dash press a dash. Touching ground lands the player
/// back in the grounded state.
/// </summary>
[System.Serializable]
public class PlayerAirState : PlayerPhysicsState
{
	public override void Enter(PhysicsStateParams inParams)
	{
		base.Enter(inParams);
		GetPhysics().SetUseGravity(true);
	}

	public override void Tick()
	{
		if (!GetInput().HasBottomControl())
		{
			return;
		}

		if (GetInput().AnyJumpPressed())
		{
			if (GetPhysics().CanJump())
			{
				GetPhysics().DoJump(Tweakables.Player.jumpForce);
				return;
			}

			if (GetPhysics().CanPound())
			{
				GetPhysics().ChangeState(PhysicsStateType.Pound);
				return;
			}
		}

		CheckDashInput();
	}

	public override void FixedTick()
	{
		// Landing is not checked while the jump is still rising off the ground.
		if (GetPhysics().rigidbody.velocity.y <= 0f && GetPhysics().CheckIsGrounded())
		{
			GetPhysics().ChangeState(PhysicsStateType.Grounded);
			return;
		}

		if (GetInput().HasBottomControl())
		{
			// Letting go of jump ends the variable jump, so a tap gives a short hop.
			bool jumpHeld = GetInput().JumpHeld() || GetInput().Jump2Held();
			if (jumpHeld && GetPhysics().IsVariableJumping())
			{
				GetPhysics().AddVariableJumpForce();
			}
			else
			{
				GetPhysics().StopVariableJump();
			}

			GetPhysics().HandleMovement(GetInput().GetLeftStick(true));
		}
		else
		{
			GetPhysics().StopVariableJump();
			GetPhysics().HandleMovement(Vector2.zero);
		}

		if (GetInput().HasTopControl())
		{
			GetPhysics().GetSausage().Move(GetInput().GetRightStick(true), GetInput().GetTriggers(), 1f);
		}

		base.FixedTick();
	}
}
