/// <summary>
/// Carries a match's results into the game-over state; when absent, an empty MatchResults is used.
/// </summary>
public class GameStateGameOverParams : SSCGameStateParams
{
	public MatchResults matchResults;
}
