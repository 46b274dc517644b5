/*
 * Runs the pause menu panel. On enable it builds the option buttons that suit the current game
 * state stack, fills one info widget per human player with save data, and slides the pane in while
 * fading in the blur. The click handlers are guarded by the input cooldown and by any running
 * transition coroutine. When allowed, a handler hides the panel, opens settings, or replaces the
 * game state stack once a load panel has opened. HideRoutine pops the pause state after the
 * slide-out. Buttons are destroyed on disable and rebuilt on the next enable, and the interactable
 * lens callback is attached only while the panel is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System.Collections;
using System.Collections.Generic;

using Object = UnityEngine.Object;

public class PanelPauseMenu : PanelBase
{
    [SerializeField] private RectTransform _pausePane = null;
    /// <summary>
    /// Read from this GameObject's RawImage in Awake; its alpha is what fades the blur overlay in
    /// and out.
    /// </summary>
    private RawImage _blurTex = null;

    [SerializeField] [FormerlySerializedAs("_buttonPrefab")] private Button _buttonTemplate = null;

    /// <summary>
    /// One info widget is cloned per anchor, so the anchor count is the number of widgets
    /// available.
    /// </summary>
    [SerializeField] private RectTransform[]      _infoWidgetAnchors = null;
    [SerializeField] private WidgetPausePlayerInfo _infoWidgetTemplate = null;

    [SerializeField] private VerticalLayoutGroup _buttonLayout = null;

    /// <summary>
    /// Non-null while the post-open cooldown runs; every click handler returns early while it is
    /// set.
    /// </summary>
    private Coroutine _inputCooldownRoutine = null;
    /// <summary>
    /// Set while the hub or mode-select coroutine runs and cleared at its end, blocking the other
    /// click handlers meanwhile.
    /// </summary>
    private Coroutine _transitionRoutine    = null;

    /// <summary>
    /// Slide and fade length in unscaled seconds, so the tween still advances while game time is
    /// paused.
    /// </summary>
    [SerializeField] private float _showTime = 0.3f;

    /// <summary>
    /// Switched off for one frame at the start of each show tween, then switched back on.
    /// </summary>
    [SerializeField] private MonoBehaviour[] _resizeHideMBs = null;

    readonly List<WidgetPausePlayerInfo> _infoWidgets  = new List<WidgetPausePlayerInfo>();
    readonly List<Button>           _buttonOptions = new List<Button>();

    /// <summary>
    /// Both lenses reduce their requests with LensUtils.AllTrue; this one passes an extra false
    /// argument that the buttons lens leaves at its default.
    /// </summary>
    public LensManager<bool> pauseAllowedLens = new LensManager<bool>(requests => LensUtils.AllTrue(requests, false));
    /// <summary>
    /// Its evaluated value reaches OnSetButtonsInteractable only while the panel is enabled.
    /// </summary>
    public LensManager<bool> buttonsInteractableLens = new LensManager<bool>(requests => LensUtils.AllTrue(requests));

    private void Awake()
    {
        _blurTex = GetComponent<RawImage>();

        // The template is hidden so that only its clones show; each clone is reactivated and has
        // its local transform reset under its anchor.
        _infoWidgetTemplate.gameObject.SetActive(false);
        for (int i = 0; i < _infoWidgetAnchors.Length; ++i)
        {
            var widget = Instantiate(_infoWidgetTemplate, _infoWidgetAnchors[i]);
            widget.gameObject.SetActive(true);
            widget.transform.ResetLocals();
            _infoWidgets.Add(widget);
        }

        _buttonTemplate.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // The buttons are built before the lens callback is attached, so a callback always finds
        // the full list.
        SetupMenuButtons();
        buttonsInteractableLens.evaluateCallback += OnSetButtonsInteractable;

        // Clearing the selection lets Update focus the first button on its next run.
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);

        CameraManager.GetUIBlur().enabled = true;
        // Both routine markers are cleared so the click guards do not see handles left from a
        // previous open.
        _showRoutine = _transitionRoutine = null;

        // Widgets are filled in order: with two human players that have save data, widgets 0 and 1
        // show their info and the rest stay hidden.
        for (int i = 0; i < _infoWidgets.Count; ++i)
            _infoWidgets[i].gameObject.SetActive(false);
        int infoIndex = 0;
        List<PlayerInfo> infos = PlayerManager.GetPlayerInfos();
        for (int i = 0; i < infos.Count; ++i)
            if (infos[i].IsHuman() && infos[i].saveData != null)
            {
                _infoWidgets[infoIndex].gameObject.SetActive(true);
                _infoWidgets[infoIndex++].SetInfo(infos[i]);
            }

        Show();

        // Started after Show, so clicks are ignored for Tweakables.UI.inputCooldownTime real
        // seconds after each open.
        _inputCooldownRoutine = StartCoroutine(InputCooldownRoutine());
    }

    /// <summary>
    /// Sets every button's interactable flag and slides the pane in or out, leaving the blur alpha
    /// untouched.
    /// </summary>
    void OnSetButtonsInteractable(bool setInteractable)
    {
        for (int i = 0; i < _buttonOptions.Count; ++i)
            _buttonOptions[i].interactable = setInteractable;
        StartCoroutine(ShowTweenRoutine(setInteractable, false));
    }

    public override IEnumerator ShowRoutine()
    {
        // Navigation is held off by a false request during the slide-in. Afterwards the cursor
        // requests are added with this panel as their context, so HideRoutine can remove them by
        // context.
        UIManager.navigationLens.AddRequest(new LensHandle<bool>(this, false));

        yield return StartCoroutine(ShowTweenRoutine(true));

        _showRoutine = null;

        UIManager.navigationLens.RemoveRequestsWithContext(this);

        UIManager.cursorVisibleLens.AddRequest(new LensHandle<bool>(this, true));
        UIManager.cursorLockLens.AddRequest(new LensHandle<CursorLockMode>(this, CursorLockMode.None));
    }

    public override IEnumerator HideRoutine()
    {
        // Cursor requests are dropped before the slide-out starts.
        UIManager.cursorVisibleLens.RemoveRequestsWithContext(this);
        UIManager.cursorLockLens.RemoveRequestsWithContext(this);

        yield return StartCoroutine(ShowTweenRoutine(false, true));

        _showRoutine = null;

        // Pops only while the pause menu state is reported active.
        if (GameManager.GSM.IsStateActive(GameStateType.PauseMenu))
            GameManager.GSM.PopGameState();
    }

    /// <summary>
    /// Moves the pane between one panel height above its rest position and zero. For example, with
    /// a height of 600, showing goes from (0, 600) to (0, 0) and hiding goes back.
    /// </summary>
    public IEnumerator ShowTweenRoutine(bool show, bool affectAlpha = true)
    {
        if (show)
        {
            // The sound is posted only if it is not already playing.
            if (!GameSounds.IsEventActive(GameSound.SFX_UI_PauseOpen))
                GameSounds.PostEvent2D(GameSound.SFX_UI_PauseOpen);
        }
        else
        {
            if (!GameSounds.IsEventActive(GameSound.SFX_UI_PauseClosed))
                GameSounds.PostEvent2D(GameSound.SFX_UI_PauseClosed);
        }

        Vector2 startPos = show ? Vector2.up * rectTransform.rect.height : Vector2.zero;
        Vector2 endPos = show ? Vector2.zero : Vector2.up * rectTransform.rect.height;

        _pausePane.anchoredPosition = startPos;

        if (show)
        {
            _pausePane.anchoredPosition = startPos;

            if (affectAlpha)
                _blurTex.color = _blurTex.color.SetA(0f);

            for (int i = 0; i < _resizeHideMBs.Length; ++i)
                _resizeHideMBs[i].enabled = false;

            // Waits one frame with those behaviours off before the movement starts.
            yield return null;

            for (int i = 0; i < _resizeHideMBs.Length; ++i)
                _resizeHideMBs[i].enabled = true;
        }

        float timer = 0f;
        while (timer < _showTime)
        {
            timer += Time.unscaledDeltaTime;

            // The time fraction is shaped by the bounce curve, and LerpUnclamped lets curve values
            // above 1 carry the pane past its end position. With _showTime 0.3, at timer 0.15 the
            // curve is sampled at 0.5.
            float bounceAlpha = Tweakables.Common.bounceOverCurve.Evaluate(timer / _showTime);

            _pausePane.anchoredPosition = Vector2.LerpUnclamped(startPos, endPos, bounceAlpha);

            if (affectAlpha)
            {
                // Linear fade: at timer 0.15 of 0.3 the alpha is 0.5, rising while showing and
                // falling while hiding.
                float blur_alpha = timer / _showTime;
                if (!show) blur_alpha = 1f - blur_alpha;
                _blurTex.color = _blurTex.color.SetA(blur_alpha);
            }

            yield return null;
        }
    }

    IEnumerator InputCooldownRoutine()
    {
        yield return new WaitForSecondsRealtime(Tweakables.UI.inputCooldownTime);
        _inputCooldownRoutine = null;
    }

    void ClearMenuButtons()
    {
        // Unity's bool conversion skips entries whose objects are already destroyed.
        for (int i = 0; i < _buttonOptions.Count; ++i)
            if (_buttonOptions[i])
                Destroy(_buttonOptions[i].gameObject);
        _buttonOptions.Clear();
    }

    void SetupMenuButtons()
    {
        // RESUME is always added first, and Update focuses _buttonOptions[0], so it takes default
        // focus.
        AddMenuButton("RESUME", OnClickResume);

        //two end scenarios decide whether to return to hub, arena mode select, or non
        GameStatePlayMode rootPlayMode = GameManager.GSM.GetStackedState<GameStatePlayMode>();

        // PLAYER SELECT appears only in the overworld or arena mode select, and only with no quest
        // in progress.
        if (GameManager.GSM.AnyStateActive(new GameStateType[] { GameStateType.Overworld, GameStateType.ArenaModeSelect }) &&
             !AdventureManager.HasQuestInProgress())
        {
             AddMenuButton("PLAYER SELECT", OnClickPlayerSelect);
        }

        if (rootPlayMode)
        {
            // The as cast yields null for play modes that are not game modes, which then fails the
            // MODE SELECT check.
            GameStateGameMode rootGameMode = rootPlayMode as GameStateGameMode;
            if (rootGameMode && !rootGameMode.ownerQuest && !rootGameMode.IsRootGameStateType(GameStateType.AdventureFinale))
                AddMenuButton("MODE SELECT", OnClickModeSelect);

            //try to return to hub
            if (rootPlayMode.IsRootGameStateType(GameStateType.Overworld) &&
                   (rootGameMode == null || rootGameMode.ownerQuest == null))
                    AddMenuButton("GO TO HUB", OnClickHub);
            else
                AddMenuButton("MAIN MENU", OnClickMenu);
        }

        AddMenuButton("SETTINGS", OnClickSettings);
    }

    void AddMenuButton(string buttonText, UnityEngine.Events.UnityAction buttonAction)
    {
        Button buttonInstantiate = Instantiate(_buttonTemplate);
        buttonInstantiate.gameObject.SetActive(true);
        // SetParent keeps world scale by default, so the local scale is reset to one afterwards.
        buttonInstantiate.transform.SetParent(_buttonLayout.transform);
        buttonInstantiate.transform.localScale = Vector3.one;
        buttonInstantiate.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = LocUtils.Translate(buttonText);
        buttonInstantiate.onClick.AddListener(buttonAction);
        _buttonOptions.Add(buttonInstantiate);
    }

    void Update()
    {
        //cursor interactions off, navigations in
        if (UnityEngine.EventSystems.EventSystem.current)
        {
            GameObject selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            // Whenever nothing is selected, or the selection lies outside this panel, and this
            // panel is on top, focus returns to the first button.
            if ((!selected || !selected.transform.IsChildOf(transform)) && IsTopActivePanel())
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_buttonOptions[0].gameObject);
        }

        // Escape goes through OnClickResume, so it is subject to the same guards.
        if (Input.GetKeyDown(KeyCode.Escape))
            OnClickResume();
    }

    public void OnClickResume()
    {
        // Resume is also ignored while a show or hide animation runs or the settings panel is
        // open.
        if (_inputCooldownRoutine != null || _transitionRoutine != null || _showRoutine != null || UIManager.GetPanel<PanelSettings>().gameObject.activeInHierarchy)
            return;

        Hide();
    }

    public void OnClickHub()
    {
        if (_inputCooldownRoutine != null || _transitionRoutine != null)
            return;

        _transitionRoutine = StartCoroutine(ReturnToHubRoutine());
    }

    IEnumerator ReturnToHubRoutine()
    {
        // Waits for the load panel to open before the states are changed.
        yield return UIManager.GetPanel<PanelLoadSave>().Open(PanelLoadSave.OpenMode.Load);

        PlayerManager.CachePlayerInfos();
        // The level is read from the stacked play mode before ClearGameStates empties the stack.
        GameStatePlayModeParams overworldParams = new GameStatePlayModeParams
        {
            skipPlayerSelect = true,
            fromLevel = GameManager.GSM.GetStackedState<GameStatePlayMode>().GetLevelToLoad(),
            rootGameStateType = GameStateType.Overworld
        };
        // Clearing before pushing leaves only the new overworld state on the stack.
        GameManager.GSM.ClearGameStates();
        GameManager.GSM.PushGameState<GameStateOverworld>(overworldParams);

        _transitionRoutine = null;
    }

    public void OnClickModeSelect()
    {
        if (_inputCooldownRoutine != null || _transitionRoutine != null)
            return;

        _transitionRoutine = StartCoroutine(ReturnToModeSelectRoutine());
    }

    IEnumerator ReturnToModeSelectRoutine()
    {
        yield return UIManager.GetPanel<PanelLoadSave>().Open(PanelLoadSave.OpenMode.Load);

        // This path caches and then clears the player infos; the hub path only caches them.
        PlayerManager.CachePlayerInfos();
        PlayerManager.ClearPlayerInfos();
        // Looked up before the stack is cleared, since its level and root type feed the new
        // parameters.
        GameStateArenaMode arenaMode = GameManager.GSM.GetStackedState<GameStateArenaMode>();
        GameStatePlayModeParams modeSelectParams = new GameStatePlayModeParams
        {
            level = arenaMode.GetLevelToLoad(),
            skipPlayerSelect = true,
            rootGameStateType = arenaMode.GetRootGameStateType()
        };
        GameManager.GSM.ClearGameStates();
        GameManager.GSM.PushGameState<GameStateArenaModeSelect>(modeSelectParams);

        _transitionRoutine = null;
    }

    public void OnClickPlayerSelect()
    {
        if (_inputCooldownRoutine != null || _transitionRoutine != null)
            return;

        UIManager.GetPanel<PanelQuickLoad>().gameObject.SetActive(true);
        // The first pop removes the pause state, so GetActiveState then returns the play mode
        // beneath it.
        GameManager.GSM.PopGameState();
        GameStatePlayModeParams returnParams = null;
        GameStateType gameStateType = GameManager.GSM.GetActiveState().GetAssociatedGameStateType();
        if (gameStateType == GameStateType.Overworld)
        {
            returnParams = new GameStatePlayModeParams
            {
                level = GameScenes.Overworld,
                rootGameStateType = GameManager.GSM.GetActiveState().GetRootGameStateType()
            };
        }
        else
        {
            // Outside the overworld, the active state is read as GameStateArenaMode.
            returnParams = new GameStatePlayModeParams
            {
                level = GameManager.GSM.GetActiveState<GameStateArenaMode>().GetLevelToLoad(),
                rootGameStateType = GameManager.GSM.GetActiveState().GetRootGameStateType()
            };
        }
        // The second pop removes that play mode, and the same type is pushed back with new
        // parameters; for the overworld the level is GameScenes.Overworld.
        GameManager.GSM.PopGameState();
        GameManager.GSM.PushGameState(gameStateType, returnParams);
    }

    public void OnClickSettings()
    {
        if (_inputCooldownRoutine != null || _transitionRoutine != null)
            return;

        // Settings open on top of this panel, which stays enabled; resume stays blocked until
        // settings close.
        UIManager.GetPanel<PanelSettings>().gameObject.SetActive(true);
    }

    public void OnClickMenu()
    {
        if (_inputCooldownRoutine != null || _transitionRoutine != null)
            return;

        GameManager.ReturnToMenu();
    }

    private void OnDisable()
    {
        // Destroying the buttons here means OnEnable rebuilds them for whatever state stack is
        // current at the next open.
        ClearMenuButtons();

        // The blur is switched off only when a CameraManager singleton exists.
        if (Singleton<CameraManager>.DoesExist())
            CameraManager.GetUIBlur().enabled = false;

        // Detached here to match the attach in OnEnable, so re-enabling does not subscribe twice.
        buttonsInteractableLens.evaluateCallback -= OnSetButtonsInteractable;
    }
}
