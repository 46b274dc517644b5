/// <summary>
/// One value per concrete GameState class (SSCStateManager spawns the class named "GameState" plus
/// the value for every value but NONE), and NONE for "no state": the unset root of a state and no
/// requested mode.
/// </summary>
public enum GameStateType
{
	NONE = 0,

	// Menus and overlays pushed on top of a play state.
	MainMenu,
	PlayerSelect,
	TeamSelect,
	PauseMenu,
	GameOver,
	NextMatchSelect,
	UnlockReward,

	// Walkable hub states.
	Overworld,
	AdventureTutorial,
	SideRoom,
	GymTutorial,
	HatShopTutorial,
	UnlockHallTutorial,

	// Adventure scenes.
	AdventureDayEnd,
	AdventureFinale,
	Credits,

	// Arena states: the mode-select lobby, then the match modes as one block from PaintBall to
	// Soccer (TwitchManager.NextSport accepts a requested mode only inside that block).
	ArenaModeSelect,
	PaintBall,
	CaptureTheFlag,
	Coinz,
	Sumo,
	Soccer
}
