/// <summary>
/// Physics state that never aligns to the ground and, in each fixed step under top control, passes
/// the right stick and triggers to GetSausage().Move.
/// </summary>
public class PlayerVehicleState : PlayerPhysicsState
{
    public PlayerVehicleState()
    {
    }

    public override bool CanAlignToGround()
    {
        return false;
    }

    public override void FixedTick()
    {
        if (GetInput().HasTopControl())
        {
            GetPhysics().GetSausage().Move(GetInput().GetRightStick(true), GetInput().GetTriggers());
        }

        base.FixedTick();
    }
}
