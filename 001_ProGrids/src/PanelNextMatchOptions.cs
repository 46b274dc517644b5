/*
 * Shows the post-match choices and carries out the one the player picks. OnEnable rebuilds the
 * dynamic buttons from a hidden template based on the stacked game mode's root state, hides the
 * rematch and shuffle controls during quest play, refreshes the layout, selects the first control
 * and starts a short input lockout. Every click handler is gated by CanClick, which needs both the
 * lockout and any running transition to be finished. Most transitions wait for the load/save panel
 * to open, save to disk, cache player infos, pop two game states and push the next state with
 * parameters copied from the current mode.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class PanelNextMatchOptions : PanelBase
{
    [SerializeField] private RectTransform _contentRect;
    [SerializeField] private Button _rematchButton;
    [SerializeField] private VerticalLayoutGroup _shuffleLayout;
    [SerializeField] private Button _buttonTemplate;

    /// <summary>
    /// Non-null while the 0.8 s lockout after opening runs; CanClick rejects every click until it
    /// is cleared.
    /// </summary>
    private Coroutine _waitBeforeAcceptingInputRoutine;
    /// <summary>
    /// Set by each click handler that starts a routine and cleared as that routine's last step, so
    /// a second click cannot start another transition.
    /// </summary>
    private Coroutine _transitionRoutine;
    /// <summary>
    /// Filled at the end of OnEnable; element 0 is the default selection in both OnEnable and
    /// Update, so the panel needs at least one active Selectable child.
    /// </summary>
    private Selectable[] _currentSelectables;
    private List<Button> _spawnedButtons = new List<Button>();
    private float _waitTimeBeforeAcceptingInput = 0.8f;

    public RectTransform GetContentRect()
    {
        return _contentRect;
    }

    private bool CanClick()
    {
        return _waitBeforeAcceptingInputRoutine == null
            && _transitionRoutine == null;
    }

    private void Awake()
    {
        // The template stays inactive and only serves as a clone source; SpawnButton activates
        // each copy.
        _buttonTemplate.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // Buttons from the previous opening are deactivated before Destroy because Destroy is
        // deferred to the end of the frame. GetComponentsInChildren below skips inactive objects,
        // so stale buttons are not picked up as selectables in this frame.
        for(int i = 0; i < _spawnedButtons.Count; ++i)
        {
            _spawnedButtons[i].gameObject.SetActive(false);
            Destroy(_spawnedButtons[i].gameObject);
        }
        _spawnedButtons.Clear();

        // Both are re-enabled on every opening because quest play hides them further down.
        _rematchButton.gameObject.SetActive(true);
        _shuffleLayout.gameObject.SetActive(true);

        // Overworld with an owner quest gives CONTINUE only, Overworld without one gives RETURN TO
        // HUB and MODE SELECT, AdventureFinale gives CONTINUE to the finale, and any other root
        // gives MODE SELECT and MAIN MENU. With no GameStateGameMode stacked, no buttons are
        // spawned and rematch and shuffle stay visible.
        GameStateGameMode currentModeState = GameManager.GSM.GetStackedState<GameStateGameMode>();
        if(currentModeState)
        {
            bool isQuestPlay = false;
            if(currentModeState.IsRootGameStateType(GameStateType.Overworld))
            {
                if(currentModeState.ownerQuest)
                {
                    isQuestPlay = true;
                    SpawnButton("CONTINUE", OnClickReturnToHub);
                }
                else
                {
                    SpawnButton("RETURN TO HUB", OnClickReturnToHub);
                }
            }
            else if(currentModeState.IsRootGameStateType(GameStateType.AdventureFinale))
            {
                isQuestPlay = true;
                SpawnButton("CONTINUE", OnClickReturnToFinale);
            }

            if(isQuestPlay)
            {
                _rematchButton.gameObject.SetActive(false);
                _shuffleLayout.gameObject.SetActive(false);
            }
            else
            {
                SpawnButton("MODE SELECT", OnClickReturnToModeSelect);
                
                if(!currentModeState.IsRootGameStateType(GameStateType.Overworld))
                {
                    SpawnButton("MAIN MENU", OnClickReturnToMenu);
                }
            }
        }

        // The canvas update and the vertical fitter pass lay out the new buttons in this frame,
        // before a selection is made from them.
        Canvas.ForceUpdateCanvases();
        ContentSizeFitter[] sizeFitters = GetComponentsInChildren<ContentSizeFitter>();
        for(int i = 0; i < sizeFitters.Length; ++i)
        {
            sizeFitters[i].SetLayoutVertical();
        }

        // The first Selectable in hierarchy order becomes the selected object, and its OnSelect is
        // also called directly.
        _currentSelectables = GetComponentsInChildren<Selectable>();
        EventSystem.current.firstSelectedGameObject = _currentSelectables[0].gameObject;
        EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
        _currentSelectables[0].OnSelect(null);

        _waitBeforeAcceptingInputRoutine = StartCoroutine(WaitBeforeAcceptingInputRoutine());
    }

    /// <summary>
    /// The clone is parented next to the template so it joins the same layout group. Its local
    /// position and scale are copied after the reparent so they match the template. It is tracked
    /// for destruction on the next OnEnable.
    /// </summary>
    private Button SpawnButton(string inText, UnityEngine.Events.UnityAction inEvent)
    {
        Button clonedButton = Instantiate(_buttonTemplate);
        clonedButton.gameObject.SetActive(true);
        clonedButton.transform.SetParent(_buttonTemplate.transform.parent);
        clonedButton.transform.localPosition = _buttonTemplate.transform.localPosition;
        clonedButton.transform.localScale = _buttonTemplate.transform.localScale;
        clonedButton.GetComponentInChildren<TextMeshProUGUI>().text = inText.Translate();
        clonedButton.onClick.AddListener(inEvent);

        _spawnedButtons.Add(clonedButton);
        return clonedButton;
    }

    private void Update()
    {
        // When nothing is selected and IsTopActivePanel() returns true, the first control is
        // selected again.
        if(EventSystem.current.currentSelectedGameObject == null && IsTopActivePanel())
        {
            EventSystem.current.firstSelectedGameObject = _currentSelectables[0].gameObject;
            EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
        }
    }

    /// <summary>
    /// CanClick reads the handle, so clearing it after the delay is what enables input.
    /// </summary>
    private IEnumerator WaitBeforeAcceptingInputRoutine()
    {
        yield return new WaitForSeconds(_waitTimeBeforeAcceptingInput);

        _waitBeforeAcceptingInputRoutine = null;
    }

    #region Button Events
    public void OnClickRematch()
    {
        if(!CanClick())
            return;

        _transitionRoutine = StartCoroutine(RematchRoutine());
    }

    /// <summary>
    /// Every value for the new state is copied out of currentModeState before PopGameState(2), and
    /// the push uses only those copies. The same mode type is pushed with the same level and root,
    /// and team select is skipped.
    /// </summary>
    private IEnumerator RematchRoutine()
    {
        yield return UIManager.GetPanel<PanelLoadSave>().Open(PanelLoadSave.OpenMode.Save);
        PlatformServices.SaveToDisk();
        PlayerManager.CachePlayerInfos();

        GameStateArenaMode currentModeState = GameManager.GSM.GetStackedState<GameStateArenaMode>();
        GameStateType currentGameStateType = currentModeState.GetAssociatedGameStateType();
        GameStateGameModeParams rematchParams = new GameStateGameModeParams();
        rematchParams.skipTeamSelect = true;
        rematchParams.level = currentModeState.GetLevelToLoad();
        rematchParams.rootGameStateType = currentModeState.GetRootGameStateType();

        GameManager.GSM.PopGameState(2);
        GameManager.GSM.PushGameState(currentGameStateType, rematchParams);

        _transitionRoutine = null;
    }

    public void OnClickShuffleAll()
    {
        if(!CanClick())
            return;

        _transitionRoutine = StartCoroutine(ShuffleAllRoutine());
    }

    private IEnumerator ShuffleAllRoutine()
    {
        yield return UIManager.GetPanel<PanelLoadSave>().Open(PanelLoadSave.OpenMode.Save);
        PlatformServices.SaveToDisk();
        GameStateGameMode currentModeState = GameManager.GSM.GetStackedState<GameStateGameMode>();
        GameStateType currentGameStateType = currentModeState.GetAssociatedGameStateType();
        // The roll repeats until it differs from the current mode, so allowedGameModes must hold
        // at least one other mode or the loop never ends.
        GameStateType nextModeType = GameManager.allowedGameModes.Random();
        while(nextModeType == currentGameStateType)
        {
            nextModeType = GameManager.allowedGameModes.Random();
        }

        // The shuffle is chosen by the next mode: Soccer gets two teams, PaintBall and
        // CaptureTheFlag get four, and Sumo and Overworld get fully random teams. Any other mode
        // keeps the current teams. Player infos are cached after the shuffle so the new assignment
        // is the one stored.
        switch(nextModeType)
        {
            case GameStateType.Soccer:
            {
                PlayerManager.instance.ShuffleTwoTeams();
            } break;
            case GameStateType.PaintBall:
            case GameStateType.CaptureTheFlag:
            {
                //This only supports 4 teams of 1 members
                //Also no teams at all
                PlayerManager.instance.ShuffleFourTeams();
            } break;
            case GameStateType.Sumo:
            case GameStateType.Overworld:
            {
                PlayerManager.instance.ShuffleFullRandomTeams();
            } break;
        }
        PlayerManager.CachePlayerInfos();

        GameStateGameModeParams shuffleAllParams = new GameStateGameModeParams();
        shuffleAllParams.skipTeamSelect = true;
        shuffleAllParams.level = currentModeState.GetLevelToLoad();
        shuffleAllParams.rootGameStateType = currentModeState.GetRootGameStateType();

        GameManager.GSM.PopGameState(2);
        // The rolled mode is pushed, not the current one, with the level and root taken from the
        // finished match.
        GameManager.GSM.PushGameState(nextModeType, shuffleAllParams);

        _transitionRoutine = null;
    }

    public void OnClickShuffleTeams()
    {
        if(!CanClick())
            return;

        _transitionRoutine = StartCoroutine(ShuffleTeamsRoutine());
    }

    private IEnumerator ShuffleTeamsRoutine()
    {
        yield return UIManager.GetPanel<PanelLoadSave>().Open(PanelLoadSave.OpenMode.Save);
        PlatformServices.SaveToDisk();
        GameStateGameMode currentModeState = GameManager.GSM.GetStackedState<GameStateGameMode>();
        GameStateType currentGameStateType = currentModeState.GetAssociatedGameStateType();

        // The shuffle is chosen by the current mode, and the same mode is pushed again afterwards.
        switch(currentGameStateType)
        {
            case GameStateType.Soccer:
            {
                PlayerManager.instance.ShuffleTwoTeams();
            } break;
            case GameStateType.PaintBall:
            case GameStateType.CaptureTheFlag:
            {
                //This only supports 4 teams of 1 members
                //Also no teams at all
                PlayerManager.instance.ShuffleFourTeams();
            } break;
            case GameStateType.Sumo:
            case GameStateType.Overworld:
            {
                PlayerManager.instance.ShuffleFullRandomTeams();
            } break;
        }
        PlayerManager.CachePlayerInfos();

        GameStateGameModeParams shuffleTeamsParams = new GameStateGameModeParams();
        shuffleTeamsParams.skipTeamSelect = true;
        shuffleTeamsParams.level = currentModeState.GetLevelToLoad();
        shuffleTeamsParams.rootGameStateType = currentModeState.GetRootGameStateType();

        GameManager.GSM.PopGameState(2);
        GameManager.GSM.PushGameState(currentGameStateType, shuffleTeamsParams);

        _transitionRoutine = null;
    }

    public void OnClickShuffleMode()
    {
        if(!CanClick())
            return;

        _transitionRoutine = StartCoroutine(ShuffleModeRoutine());
    }

    private IEnumerator ShuffleModeRoutine()
    {
        yield return UIManager.GetPanel<PanelLoadSave>().Open(PanelLoadSave.OpenMode.Save);
        PlatformServices.SaveToDisk();
        GameStateGameMode currentModeState = GameManager.GSM.GetStackedState<GameStateGameMode>();
        GameStateType currentGameStateType = currentModeState.GetAssociatedGameStateType();

        GameStateType nextModeType = GameManager.allowedGameModes.Random();
        while(nextModeType == currentGameStateType)
        {
            nextModeType = GameManager.allowedGameModes.Random();
        }

        List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
        bool teamSelectRequired = false;
        // Teams are kept, but if any player's teamID cannot exist in the new mode, team select is
        // forced. Soccer allows IDs 0–1, and PaintBall and CaptureTheFlag allow 0–3.
        switch(nextModeType)
        {
            case GameStateType.Soccer:
            {
                //Look for any orphaned team IDs
                //If any exist, we need to re-select teams
                for(int i = 0; i < playerInfos.Count; ++i)
                {
                    // Example: teamIDs {0, 1, 2} moving to Soccer hit 2 > 1, so skipTeamSelect
                    // becomes false. Modes other than the three checked here never force team
                    // select.
                    if((int)playerInfos[i].teamID > 1)
                    {
                        teamSelectRequired = true;
                        break;
                    }
                }
            } break;
            case GameStateType.PaintBall:
            case GameStateType.CaptureTheFlag:
            {
                //Look for any orphaned team IDs
                //If any exist, we need to re-select teams
                for(int i = 0; i < playerInfos.Count; ++i)
                {
                    if((int)playerInfos[i].teamID > 3)
                    {
                        teamSelectRequired = true;
                        break;
                    }
                }
            } break;
        }
        PlayerManager.CachePlayerInfos();
        GameStateGameModeParams shuffleModeParams = new GameStateGameModeParams();
        shuffleModeParams.skipTeamSelect = !teamSelectRequired;
        shuffleModeParams.level = currentModeState.GetLevelToLoad();
        shuffleModeParams.rootGameStateType = currentModeState.GetRootGameStateType();

        GameManager.GSM.PopGameState(2);
        GameManager.GSM.PushGameState(nextModeType, shuffleModeParams);

        _transitionRoutine = null;
    }

    public void OnClickReturnToMenu()
    {
        if(!CanClick())
            return;

        // Leaves directly without a save step or a transition routine, so _transitionRoutine stays
        // null.
        GameManager.ReturnToMenu();
    }

    public void OnClickReturnToHub()
    {
        if(!CanClick())
            return;

        _transitionRoutine = StartCoroutine(ReturnToHubRoutine());
    }

    private IEnumerator ReturnToHubRoutine()
    {
        yield return UIManager.GetPanel<PanelLoadSave>().Open(PanelLoadSave.OpenMode.Save);
        PlatformServices.SaveToDisk();

        // EntranceHub remains the fromLevel for quest matches or when no mode state is stacked;
        // otherwise the finished match's level is used.
        GameScenes prevLevel = GameScenes.EntranceHub;
        GameStateGameMode currentGameMode = GameManager.GSM.GetStackedState<GameStateGameMode>();
        if(currentGameMode && !currentGameMode.ownerQuest)
        {
            prevLevel = currentGameMode.GetLevelToLoad();
        }

        PlayerManager.CachePlayerInfos();
        GameManager.GSM.PopGameState(2);
        GameStatePlayModeParams hubParams = new GameStatePlayModeParams();
        hubParams.level = GameScenes.Overworld;
        hubParams.fromLevel = prevLevel;
        hubParams.rootGameStateType = GameStateType.Overworld;
        hubParams.skipPlayerSelect = true; //We don't allow changes for mode select after a match
        hubParams.allowShowLabel = false;
        GameManager.GSM.PushGameState<GameStateOverworld>(hubParams);

        _transitionRoutine = null;
    }

    public void OnClickReturnToFinale()
    {
        if(!CanClick())
            return;

        _transitionRoutine = StartCoroutine(ReturnToFinaleRoutine());
    }

    private IEnumerator ReturnToFinaleRoutine()
    {
        // Unlike the other routines, this one opens the panel in Load mode and does not call
        // SaveToDisk.
        yield return UIManager.GetPanel<PanelLoadSave>().Open(PanelLoadSave.OpenMode.Load);

        PlayerManager.CachePlayerInfos();

        GameManager.GSM.PopGameState(2);
        GameManager.GSM.PushGameState<GameStateAdventureFinale>(new AdventureFinaleParams(true));

        _transitionRoutine = null;
    }

    public void OnClickReturnToModeSelect()
    {
        if(!CanClick())
            return;

        _transitionRoutine = StartCoroutine(ReturnToModeSelectRoutine());
    }

    private IEnumerator ReturnToModeSelectRoutine()
    {
        yield return UIManager.GetPanel<PanelLoadSave>().Open(PanelLoadSave.OpenMode.Save);
        PlatformServices.SaveToDisk();

        PlayerManager.CachePlayerInfos();
        // The cache call comes first, so the cached player infos hold the roster from before the
        // clear.
        PlayerManager.ClearPlayerInfos();
        GameStateGameMode currentModeState = GameManager.GSM.GetStackedState<GameStateGameMode>();
        GameStatePlayModeParams modeSelectParams = new GameStatePlayModeParams();
        modeSelectParams.skipPlayerSelect = true;
        modeSelectParams.level = currentModeState.GetLevelToLoad();
        modeSelectParams.rootGameStateType = currentModeState.GetRootGameStateType();

        GameManager.GSM.PopGameState(2);
        GameManager.GSM.PushGameState<GameStateArenaModeSelect>(modeSelectParams);

        _transitionRoutine = null;
    }
    #endregion
}
