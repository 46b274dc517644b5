/*
 * Provides a world-space arena picker that follows a target and lets one player choose an arena
 * from a grid of options. SpawnWidget places it under the world UI canvas and binds the player and
 * target. OnEnable preselects the option for the current arena-select level, blocks pausing,
 * listens for player destruction and scales the widget open. LateUpdate ignores input while any
 * open, close or level-change coroutine is running. OnDisable removes the pause request and
 * listener and stops every coroutine.
 */
using DG.Tweening;
using InControl;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WidgetArenaSelect : WidgetFollowTarget
{
    [HideInInspector]
    public ArenaSelectTrigger arenaSelectTrigger;
    [HideInInspector]
    public PlayerInfo _playerInfo;
    private Player _player;

    public static WidgetArenaSelect SpawnWidget(Player player, Transform target)
    {
        // The spawned copy is activated only after SetPlayer and SetTarget, so OnEnable and
        // LateUpdate see a bound player.
        Tweakables.UI.arenaSelectPrefab.gameObject.SetActive(false);
        WidgetArenaSelect widgetMatchInfo = Tweakables.UI.arenaSelectPrefab.Spawn(UIManager.GetWorldUICanvas().transform);
        widgetMatchInfo.transform.ResetLocals(WadeUtils.ResetType.LOCAL_POS);
        widgetMatchInfo.SetPlayer(player);
        // The offset is 1.35 units opposite the target's forward direction plus 1.3 units
        // downward.
        widgetMatchInfo.SetTarget(target, -target.transform.forward * 1.35f + (-Vector3.up * 1.3f));
        widgetMatchInfo.gameObject.SetActive(true);

        return widgetMatchInfo;
    }

    private void Awake()
    {
        // This tween pulses the cursor on every confirm press, including a denied one.
        _highlightTween = _highlightCursor.GetComponent<ScaleTween>();
    }

    [SerializeField]
    private Image _highlightCursor;
    private ScaleTween _highlightTween;
    private Coroutine _openRoutine;
    /// <summary>
    /// Time of the last stick move that changed the selection; it rate-limits navigation together
    /// with inputCooldownTime.
    /// </summary>
    private float _lastInputTime;

    protected override void OnEnable()
    {
        UIManager.RefreshPlatformIcons(this); 

        // The request is keyed by this widget, and OnDisable removes every request with this
        // context.
        UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens.AddRequest(new LensHandle<bool>(this, false));

        // Every option is deselected first, so SetSelection leaves exactly one marked. If several
        // options share the active level, the last one wins; if none match, _selectedIndex keeps
        // its previous value (0 on the first enable).
        for(int i = 0; i < _arenaOptions.Length; i++) 
        {
            if(_arenaOptions[i].GetLevelToLoad() == GameManager.GSM.GetActiveState<GameStateArenaModeSelect>().GetLevelToLoad()) { _selectedIndex = i; }
            _arenaOptions[i].SetSelected(false);
        }
        SetSelection(_arenaOptions[_selectedIndex]);

        GameEvents.AddListener<GameEventPlayerDestroyed>(OnPlayerDeath);

        // While this handle is non-null, LateUpdate reads no input.
        _openRoutine = StartCoroutine(OpenRoutine(true));
    }

    [SerializeField]
    private WidgetArenaOption[] _arenaOptions;
    private WidgetArenaOption _selectedOption;
    /// <summary>
    /// Persists across enables and indexes _arenaOptions.
    /// </summary>
    private int _selectedIndex;
    protected override void LateUpdate()
    {
        base.LateUpdate();

        // _playerInfo is filled by SetPlayer; without it the widget only follows its target.
        if(_playerInfo)
        {
            bool openingMenu = _openRoutine != null,
                enteringArena = GameManager.GSM.IsInState(GameStateType.TeamSelect),
                goingToLevel = _goToLevelRoutine != null;
            if (goingToLevel || openingMenu || enteringArena) { return; }

            // Confirm has three outcomes. A locked arena is denied. The arena already loaded for
            // this state just closes the picker. Any other arena starts the save-and-switch
            // routine.
            if (_playerInfo.inputDevice.Action1.WasPressed)
            {
                if(_selectedOption.IsLocked())
                {
                    GameSounds.PostEvent2D(GameSound.SFX_UI_Deny);
                }
                else if (_selectedOption.GetLevelToLoad() == GameManager.GSM.GetActiveState<GameStateArenaModeSelect>().GetLevelToLoad()) { _openRoutine = StartCoroutine(OpenRoutine(false)); }
                else { _goToLevelRoutine = StartCoroutine(GoToLevelRoutine()); }

                _highlightTween.Play(true);
            }
            else if(_playerInfo.inputDevice.Action2.WasPressed) 
            {
                // Cancel plays the open animation in reverse, and that routine deactivates the
                // widget when it ends.
                _openRoutine = StartCoroutine(OpenRoutine(false));
            }
            else if(Time.time - _lastInputTime >= Tweakables.UI.inputCooldownTime)
            {
                Vector2 leftStickInput = _player.GetInput().GetLeftStick();
                // A dead zone of 0.3 filters small stick drift.
                if (leftStickInput.magnitude > 0.3f)
                {
                    int changeI = _selectedIndex;
                    // The larger axis decides whether the move is horizontal or vertical, so a
                    // diagonal push moves along one axis only.
                    if(Mathf.Abs(leftStickInput.x) > Mathf.Abs(leftStickInput.y))
                    {
                        if(leftStickInput.x > 0f)
                        {
                            if (_selectedIndex % 2 == 0) { _selectedIndex++; }
                        }
                        else if(leftStickInput.x < 0f)
                        {
                            if (_selectedIndex % 2 != 0) { _selectedIndex--; }
                        }
                    }
                    else
                    {
                        if(leftStickInput.y > 0f && _selectedIndex >= 2) { _selectedIndex -= 2; }
                        else if(leftStickInput.y < 0f && _selectedIndex < 2) { _selectedIndex += 2; }
                    }
                    // The cooldown timestamp updates only on a real change, so pushing against an
                    // edge costs no cooldown.
                    if(changeI != _selectedIndex)
                    {
                        _lastInputTime = Time.time;
                        SetSelection(_arenaOptions[_selectedIndex]);
                    }
                }
            }
        }
    }
    private Coroutine _goToLevelRoutine;
    /// <summary>
    /// Builds parameters for the chosen level that skip player select and keep the current root
    /// state type. It then hides the arena-select trigger, waits for the save panel, and writes the
    /// save to disk. After a 0.7 second real-time pause that ignores timeScale, it replaces the
    /// active state with a new ArenaModeSelect for that level.
    /// </summary>
    private IEnumerator GoToLevelRoutine()
    {
        GameStatePlayModeParams nextStateParams = new GameStatePlayModeParams
        {
            level = _selectedOption.GetLevelToLoad(),
            skipPlayerSelect = true,
            rootGameStateType = GameManager.GSM.GetActiveState().GetRootGameStateType()
        };

        arenaSelectTrigger.gameObject.SetActive(false);

        // Save the player's data
        yield return UIManager.GetPanel<PanelLoadSave>().Open(PanelLoadSave.OpenMode.Save);
        PlatformServices.SaveToDisk();

        yield return new WaitForSecondsRealtime(0.7f);

        // Popping before pushing means the new ArenaModeSelect replaces the current state rather
        // than stacking on it.
        GameManager.GSM.PopGameState();
        GameManager.GSM.PushGameState(GameStateType.ArenaModeSelect, nextStateParams);

        // Deactivating runs OnDisable, which also clears the pause request, the listener and the
        // routine handles.
        gameObject.SetActive(false);

        _goToLevelRoutine = null;
    }

    [SerializeField]
    private float _openTimer = 0.25f,
        _selectScaleMod = 0.9f;
    /// <summary>
    /// Scales the widget between zero and _initScale along bounceOverCurve. When closing, alpha is
    /// 1 minus the curve and is clamped to 0..1, so halfway through a close the scale is (1 -
    /// curve(0.5)) of _initScale, and a curve value above 1 gives scale 0 rather than a negative
    /// scale. When opening, LerpUnclamped lets the scale overshoot _initScale wherever the curve
    /// exceeds 1.
    /// </summary>
    private IEnumerator OpenRoutine(bool open)
    {
        float timer = 0f;
        while (timer < _openTimer)
        {
            timer += Time.deltaTime;
            float alpha = Tweakables.Common.bounceOverCurve.Evaluate(timer / _openTimer);
            if (!open) { alpha = Mathf.Clamp01(1f - alpha); }

            transform.localScale = Vector3.LerpUnclamped(Vector3.zero, _initScale, alpha);
            yield return null;
        }

        // Ending a close deactivates the widget, which runs the OnDisable cleanup.
        if (!open) { gameObject.SetActive(false); }

        _openRoutine = null;
    }
    /// <summary>
    /// Moves the cursor into the chosen option and colors it by lock state. It then starts a scale
    /// tween on every option so only the chosen one shrinks.
    /// </summary>
    private void SetSelection(WidgetArenaOption arenaOption)
    {
        if (_selectedOption) { _selectedOption.SetSelected(false); }
        _selectedOption = arenaOption;
        arenaOption.SetSelected(true);

        _highlightCursor.color = arenaOption.IsLocked() ? _lockedColor : _unlockedColor;

        _highlightCursor.rectTransform.SetParent(arenaOption.transform);
        // After reparenting, the cursor is the last child, and childCount - 2 moves it one slot
        // earlier. For example, with 3 original children the cursor goes from index 3 to index 2,
        // just before the option's last original child.
        _highlightCursor.rectTransform.SetSiblingIndex(arenaOption.transform.childCount - 2);
        _highlightCursor.rectTransform.ResetLocals(WadeUtils.ResetType.LOCAL_POS_ROT_SCALE);
        _highlightCursor.rectTransform.anchoredPosition = Vector2.zero;
        // The cursor takes the option's size, so options of different sizes are outlined
        // correctly.
        _highlightCursor.rectTransform.sizeDelta = arenaOption.rectTransform.sizeDelta;

        for (int i = 0; i < _arenaOptions.Length; i++) { StartCoroutine(SelectSizeTweenRoutine(_arenaOptions[i], arenaOption == _arenaOptions[i])); }
    }
    [SerializeField]
    private float _sizeTweenTime = 0.2f;
    [SerializeField]
    private Color _unlockedColor = Color.green,
        _lockedColor = Color.red;
    private IEnumerator SelectSizeTweenRoutine(WidgetArenaOption arenaOption, bool selected)
    {
        // The tween starts from the current scale, so a new selection continues smoothly from a
        // half-finished tween. The selected option ends at _selectScaleMod (0.9 by default) and
        // the others at 1.
        Vector3 startScale = arenaOption.transform.localScale, endScale = selected ? Vector3.one * _selectScaleMod : Vector3.one;
        float timer = 0f;
        while (timer < _sizeTweenTime)
        {
            timer += Time.deltaTime;

            // Stops the tween if the option was destroyed while it ran.
            if(!arenaOption) { yield break; }
            float alpha = Tweakables.Common.bounceOverCurve.Evaluate(timer / _sizeTweenTime);

            arenaOption.transform.localScale = Vector3.LerpUnclamped(startScale, endScale, alpha);
            yield return null;
        }
    }

    private void OnDisable()
    {
        // Cleanup is skipped when those singletons no longer exist.
        if(AutoSingleton<UIManager>.DoesExist()) { UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens.RemoveRequestsWithContext(this); }
        if(Singleton<GameEvents>.DoesExist()) { GameEvents.RemoveListener<GameEventPlayerDestroyed>(OnPlayerDeath); }

        // This also stops the size tweens. The handles are cleared so the next enable does not see
        // a routine as still running.
        StopAllCoroutines();
        _goToLevelRoutine = null;
        _openRoutine = null;
    }

    /// <summary>
    /// When the bound player is destroyed, the picker starts its close animation. If an open or
    /// close routine is already running, it deactivates at once instead.
    /// </summary>
    private void OnPlayerDeath(GameEventPlayerDestroyed gameEvent)
    {
        if(gameEvent.GetPlayer() == _player) 
        { 
            if(_openRoutine == null) { _openRoutine = StartCoroutine(OpenRoutine(false)); }
            else { gameObject.SetActive(false); }
        }
    }

    public void SetPlayer(Player player)
    {
        _player = player;
        _playerInfo = player.GetInfo();
    }
}
