/// <summary>
/// Scopes that stats are grouped by: one player's match, a player's totals, global and adventure.
/// </summary>
public enum StatGroupType
{
	PlayerMatch,
	PlayerAll,
	Global,
	Adventure
}
