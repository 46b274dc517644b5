/// <summary>
/// Specializes the generic OverlapSensor for MoveOnPath; it adds no members.
/// </summary>
public class MoveOnPathOverlapSensor : OverlapSensor<MoveOnPath>
{
}
