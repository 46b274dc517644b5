/// <summary>
/// SpawnPoint subclass with no members of its own, so it behaves exactly as a SpawnPoint.
/// </summary>
public class RespawnPoint : SpawnPoint
{
    
}
