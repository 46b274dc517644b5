/// <summary>
/// Platforms the game runs on; Steam, DRMFree, PS4, XboxOne and Switch are single bits (1, 2, 4, 8,
/// 16), and PC's value 3 equals Steam | DRMFree numerically.
/// </summary>
public enum PlatformID
{
	None = 0,
	Steam = 1,
	DRMFree = 2,
	PC = 3,
	PS4 = 4,
	XboxOne = 8,
	Switch = 0x10
}
