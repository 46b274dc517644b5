using UnityEngine;

/// <summary>
/// On the ground: the left stick moves the player, the right stick and triggers swing the head,
/// jump and dash presses start a jump or a dash. Losing the ground drops the player into the air
/// state with the late-jump window open.
/// </summary>
[System.Serializable]
public class PlayerGroundedState : PlayerPhysicsState
{
	public override void Enter(PhysicsStateParams inParams)
	{
		base.Enter(inParams);
		GetPhysics().SetUseGravity(true);
		GetPhysics().StopVariableJump();
	}

	public override void Tick()
	{
		if (GetInput().HasBottomControl())
		{
			if (GetInput().AnyJumpPressed() && GetPhysics().CanJump())
			{
				GetPhysics().DoJump(Tweakables.Player.jumpForce);
				return;
			}

			CheckDashInput();
		}
	}

	public override void FixedTick()
	{
		if (!GetPhysics().CheckIsGrounded())
		{
			GetPhysics().ChangeState(PhysicsStateType.Air);
			GetPhysics().StartLateJumpTimer();
			return;
		}

		if (GetInput().HasBottomControl())
		{
			GetPhysics().HandleMovement(GetInput().GetLeftStick(true));
		}
		else
		{
			GetPhysics().HandleMovement(Vector2.zero);
		}

		if (GetInput().HasTopControl())
		{
			GetPhysics().GetSausage().Move(GetInput().GetRightStick(true), GetInput().GetTriggers(), 1f);
		}

		base.FixedTick();
	}
}
