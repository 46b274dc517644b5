public class GameStateGameModeParams : GameStatePlayModeParams
{
    public bool         skipTeamSelect;
    public Quest        ownerQuest;
    public MatchResults matchResults;

    public GameStateGameModeParams()
    {
    }

    //so you can write if(modeParams){}  instead of if( modeParams != null ){}
    public static implicit operator bool(GameStateGameModeParams inParams)
    {
        // ReferenceEquals bypasses any == overload; only a null reference gives false.
        return !object.ReferenceEquals(inParams, null);
    }
}
