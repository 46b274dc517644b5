/*
 * Sends players to another level. After the save panel finishes, the game is written to disk, the
 * current game state is popped, and the chosen one is pushed with play-mode parameters. Callers
 * may pass their own parameters through the Interact overload; otherwise defaults are built from
 * the current play mode. The trigger is blocked while a quest is in progress or a transfer is
 * already running.
 */
using UnityEngine;
using System.Collections;

public class GoToLevelTrigger : InteractTrigger
{
    [SerializeField] private GameScenes _levelToLoad = GameScenes.TastyTerrace_Type1;
    [SerializeField] private GameStateType _gameState = GameStateType.Sumo;
    [SerializeField] private TeamSpawn _teamSpawn = default;
    private Coroutine _goToLevelRoutine;
    private GameStatePlayModeParams _overridePlayModeParams;

    public GameScenes GetLevelToLoad()
    {
        return _levelToLoad;
    }

    public GameStateType GetGameState()
    {
        return _gameState;
    }

    public override string GetInteractionName()
    {
        return LocUtils.Translate(_levelToLoad.ToString()).SplitIntoWordsByCase().ToUpper();
    }

    public TeamSpawn GetTeamSpawn()
    {
        return _teamSpawn;
    }

    public GameStatePlayModeParams GetDefaultPlayModeParams()
    {
        // Records the stacked play mode's level as the origin and skips player selection, keeping
        // the active root game state type.
        return new GameStatePlayModeParams()
        {
            level = _levelToLoad,
            fromLevel = GameManager.GSM.GetStackedState<GameStatePlayMode>().GetLevelToLoad(),
            skipPlayerSelect = true,
            rootGameStateType = GameManager.GSM.GetActiveState().GetRootGameStateType()
        };
    }

    public override bool CanBeUsed(PlayerManualInput input)
    {
        if (AdventureManager.HasQuestInProgress())
        {
            return false;
        }
        return base.CanBeUsed(input) && _goToLevelRoutine == null;
    }

    public Coroutine Interact(PlayerManualInput input, GameStatePlayModeParams overridePlayModeParams)
    {
        // Stored for the routine to consume; it is cleared once the state switch is done.
        _overridePlayModeParams = overridePlayModeParams;
        return Interact(input);
    }

    public override Coroutine Interact(PlayerManualInput input)
    {
        _goToLevelRoutine = StartCoroutine(GoToLevelRoutine());
        base.Interact(input);
        return _goToLevelRoutine;
    }

    private IEnumerator GoToLevelRoutine()
    {
        // Coroutine code before the first yield runs inside StartCoroutine, so the parameters are
        // resolved during Interact itself.
        GameStatePlayModeParams playModeParams = _overridePlayModeParams ?? GetDefaultPlayModeParams();

        yield return UIManager.GetPanel<PanelLoadSave>().Open(PanelLoadSave.OpenMode.Save);

        PlatformServices.SaveToDisk();

        // Pop happens before push, so the chosen state replaces the current top state instead of
        // stacking on it.
        GameManager.GSM.PopGameState();
        GameManager.GSM.PushGameState(_gameState, playModeParams);

        _goToLevelRoutine = null;
        _overridePlayModeParams = null;
    }
}
