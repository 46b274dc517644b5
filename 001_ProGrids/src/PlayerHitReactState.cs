using UnityEngine;

/// <summary>
/// Stunned after a hit: the player takes no input while the knock-back, drag and gravity play
/// out, then returns to the grounded or air state when the hit-react time is over. Without
/// params the dash hit-react time is used.
/// </summary>
[System.Serializable]
public class PlayerHitReactState : PlayerPhysicsState
{
	private float _hitReactStartTime;
	private float _hitReactTime;

	public override void Enter(PhysicsStateParams inParams)
	{
		base.Enter(inParams);

		PlayerHitReactStateParams stateParams = inParams as PlayerHitReactStateParams;
		_hitReactTime = stateParams ? stateParams.hitReactTime : Tweakables.Player.dashHitReactTime;
		_hitReactStartTime = Time.time;

		GetPhysics().SetUseGravity(true);
		GetPhysics().StopVariableJump();
	}

	public override void FixedTick()
	{
		if (Time.time >= _hitReactStartTime + _hitReactTime)
		{
			GetPhysics().ChangeState(GetPhysics().CheckIsGrounded() ? PhysicsStateType.Grounded : PhysicsStateType.Air);
			return;
		}

		// Zero input leaves only the knock-back, slowed by drag, and gravity.
		GetPhysics().HandleMovement(Vector2.zero);

		base.FixedTick();
	}
}
