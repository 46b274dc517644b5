/// <summary>
/// Scene names in build order: scenes load by name (ToString) and by build index (the int value).
/// None is no scene: a request for no scene in particular.
/// </summary>
public enum GameScenes
{
	None = -1,

	FirstLoad = 0,
	BaseScene,
	Managers,
	Main,

	EntranceHub,
	Overworld,
	AdventureDayEndScene,
	AdventureFinale,
	CreditsScene,
	TastyTerrace_Type1,

	/// <summary>
	/// Playground and MODE_TEMPLATE come right before the arenas: a level override above them is
	/// an arena.
	/// </summary>
	Playground,
	MODE_TEMPLATE,

	/// <summary>
	/// The four arenas, consecutive in the order of the main menu's arena page.
	/// </summary>
	AQUARIUM,
	BUG_MUSEUM,
	JUNKYARD,
	TINY_TOKYO,

	/// <summary>
	/// The biome arenas played in adventure mode.
	/// </summary>
	ArenaLoader_Desert,
	ArenaLoader_Hollywood,
	ArenaLoader_Jungle,
	ArenaLoader_Kabob,
	ArenaLoader_Sea,

	/// <summary>
	/// The hub's side rooms, named by the GoToLevelTriggers that lead there: the gym, the hat shop
	/// and the unlock hall.
	/// </summary>
	Gym,
	HatShop,
	UnlockHall
}
