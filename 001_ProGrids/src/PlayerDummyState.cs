using UnityEngine;

/// <summary>
/// A display pose, e.g. the model on the unlock reward screen: no input, no gravity, no ground
/// alignment; the player is held still where it stands until another state is entered.
/// </summary>
[System.Serializable]
public class PlayerDummyState : PlayerPhysicsState
{
	public override bool CanAlignToGround()
	{
		return false;
	}

	public override void Enter(PhysicsStateParams inParams)
	{
		base.Enter(inParams);
		GetPhysics().SetUseGravity(false);
		GetPhysics().ZeroVelocity(VelocityType.All);
	}

	public override void FixedTick()
	{
		// Anything that pushed the player since the last step is undone.
		GetPhysics().ZeroVelocity(VelocityType.All);

		base.FixedTick();
	}

	public override void Exit()
	{
		base.Exit();
		GetPhysics().SetUseGravity(true);
	}
}
