/// <summary>
/// The shared first word of every state class name: the state of a GameStateType value is the
/// class named GameState plus the value's name (GameStateMainMenu for MainMenu). SSCStateManager
/// reads the word as nameof(GameState) when it spawns the states.
/// </summary>
public static class GameState
{
}
