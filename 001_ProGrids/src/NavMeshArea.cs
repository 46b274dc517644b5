/// <summary>
/// NavMesh area masks, one bit per area index; Walkable is the built-in area 0.
/// </summary>
public enum NavMeshArea
{
	Walkable = 1 << 0
}
