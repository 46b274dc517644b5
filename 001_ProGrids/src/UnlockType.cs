/// <summary>
/// Categories of unlockable content: skins, characters, arenas, hats and commentary.
/// </summary>
public enum UnlockType
{
	Skin,
	Character,
	Arena,
	Hat,
	Commentary
}
