/// <summary>
/// Specializes the generic OverlapSensor for PlayerPhysics; it adds no members.
/// </summary>
public class PlayerPhysicsOverlapSensor : OverlapSensor<PlayerPhysics>
{
}
