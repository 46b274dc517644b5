/// <summary>
/// Specializes the generic OverlapSensor for BallPhysics; it adds no members.
/// </summary>
public class BallPhysicsOverlapSensor : OverlapSensor<BallPhysics>
{
}
