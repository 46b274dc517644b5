/*
 * Shows a paged 2x2 grid of the player's unlocked hats that follows a target in world space; stick
 * and bumper input move a cursor and change pages, and each highlighted hat is put on the player
 * as a live preview. OnEnable builds the ordered hat list and the first page, then OpenRoutine
 * scales the widget in; LateUpdate reads input only while no open, close or page routine handle is
 * stored. Paging runs ChangePageRoutine, which slides the old options out and the new ones in
 * between blocks of layout slots. Confirming keeps the previewed hat and cancelling restores the
 * hat worn on opening; either one scales the widget out and deactivates it, which lets OnDisable
 * destroy the options and remove the listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using LinqTools;

public class WidgetHatSelect : WidgetFollowTarget
{
    /// <summary>
    /// Direction of a page change; Right advances _selectedHatsIndex by four and Left moves it back
    /// by four.
    /// </summary>
    enum PageDirection { Right, Left }

    [SerializeField]
    private WidgetHatOption _hatOptionTemplate;
    [SerializeField]
    private float _changePageTime = 0.2f;
    [SerializeField]
    private float _openTimer = 0.25f;
    [SerializeField]
    private float _nonSelectScaleMod = 0.9f;

    /// <summary>
    /// Option currently highlighted; SetSelection deselects it before another takes its place.
    /// </summary>
    private WidgetHatOption _selectedOption;
    private Coroutine _changePageRoutine;
    /// <summary>
    /// Time of the last stick move or finished page change, compared against the input cooldown in
    /// LateUpdate.
    /// </summary>
    private float _lastInputTime;
    /// <summary>
    /// Non-null while the open or close scale animation runs, which blocks input in LateUpdate and
    /// decides how OnPlayerDeath closes the widget.
    /// </summary>
    private Coroutine _openRoutine;

    [SerializeField]
    private RectTransform _activeHatOptionsRoot;
    /// <summary>
    /// The four option widgets of the visible page in grid order top-left, top-right, bottom-left,
    /// bottom-right, matching the index order of _selectedHats and _hatOptionColors.
    /// </summary>
    private List<WidgetHatOption> _activeHatOptions = new List<WidgetHatOption>();
    /// <summary>
    /// Options of the outgoing page while they slide away; they are destroyed when that slide ends,
    /// or by OnDisable if the widget closes first.
    /// </summary>
    private List<WidgetHatOption> _outHatOptions = new List<WidgetHatOption>();
    [HideInInspector]
    public PlayerInfo _playerInfo;
    private Player _player;

    [SerializeField]
    private RectTransform _highlightCursor;
    /// <summary>
    /// Index 0 to 3 into _activeHatOptions; even values are the left column and values below 2 are
    /// the top row.
    /// </summary>
    private int _selectedIndex;

    [SerializeField]
    private RectTransform _hatSlotLayout;
    /// <summary>
    /// Children of _hatSlotLayout in hierarchy order; the three index tables below pick which of
    /// them form the 2x2 blocks used as page positions.
    /// </summary>
    private List<RectTransform> _hatSlots = new List<RectTransform>();

    [SerializeField]
    private TextMeshProUGUI _progressText;

    [SerializeField]
    private Color[] _hatOptionColors = new Color[4];
    //                                        TOP-LEFT    TOP-RIGHT   BOT-LEFT    BOT-RIGHT
    private int[] _leftGridIndices          = { 0,          1,          6,          7   };
    /// <summary>
    /// Each table gives, per option position, the _hatSlots index of one 2x2 block: the center
    /// block holds the visible page, and the left and right blocks are where pages slide out to and
    /// in from.
    /// </summary>
    private int[] _centerGridIndices        = { 2,          3,          8,          9   };
    private int[] _rightGridIndices         = { 4,          5,          10,         11  };

    private HatType _prevHat = HatType.None;
    /// <summary>
    /// The four hat types on the visible page, filled from _unlockedHats starting at
    /// _selectedHatsIndex.
    /// </summary>
    private HatType[] _selectedHats = new HatType[4];
    /// <summary>
    /// Unlocked hat ids in display order, built in OnEnable; the page count is derived from its
    /// count divided by four.
    /// </summary>
    private List<int> _unlockedHats = new List<int>();
    /// <summary>
    /// Offset into _unlockedHats of the first hat on the current page; it moves in steps of four
    /// and is never wrapped itself, so PageInRoutine and SetPageNumberText wrap it when they use
    /// it.
    /// </summary>
    private int _selectedHatsIndex;

    private float _openTime;
    /// <summary>
    /// Seconds open after which OnDisable records the HeldUpGamePickingHat stat.
    /// </summary>
    private float _tooLongInHatSelectTime = 30f;

    protected void Awake()
    {
        // The template stays hidden; SetupHatOptions clones it and activates each clone.
        _hatOptionTemplate.gameObject.SetActive(false);
        
        // Enumerating a Transform yields its direct children in order, so _hatSlots indices follow
        // the hierarchy order that the grid tables rely on.
        foreach (RectTransform child in _hatSlotLayout)
        {
            _hatSlots.Add(child.GetComponent<RectTransform>());
        }
    }

    public static WidgetHatSelect SpawnWidget(Player player, Transform target)
    {
        // The prefab is deactivated first so the spawned copy starts inactive and its OnEnable,
        // which reads _playerInfo, runs only at SetActive(true) below, after SetPlayer has set it.
        Tweakables.UI.hatSelectPrefab.gameObject.SetActive(false);
        WidgetHatSelect widget = Tweakables.UI.hatSelectPrefab.Spawn<WidgetHatSelect>(UIManager.GetWorldUICanvas().transform);
        widget.transform.ResetLocals(WadeUtils.ResetType.Position | WadeUtils.ResetType.Rotation);
        widget.SetPlayer(player);
        // Places the widget 1.35 units behind the target along its forward axis and 2.3 units
        // below it.
        Vector3 offset = -target.transform.forward * 1.35f + -Vector3.up * 2.3f;
        widget.SetTarget(target, offset);
        widget.gameObject.SetActive(true);
        return widget;
    }

    protected override void OnEnable()
    {
        // Fallback when no save is attached: uses the first player save the platform reports.
        if (!_playerInfo.saveData)
        {
            Debug.Log("Why is save data null here? Maybe this is from editor loading?");
            _playerInfo.saveData = PlatformServices.GetPlayerSaves().First();
        }

        // Blocks pausing while open; the request is keyed to this widget so OnDisable can remove
        // it by context.
        UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens.AddRequest(new LensHandle<bool>(this, false));
        GameEvents.AddListener<GameEventPlayerDestroyed>(OnPlayerDeath);

        // Order built here: ascending ids, then the worn hat moved to the front, then 190 moved in
        // front of it. With worn hat 12 and unlocked 3, 12, 40, 190 the list becomes 190, 12, 3,
        // 40.
        _unlockedHats = _playerInfo.saveData.GetUnlockedHats().ToList();
        _unlockedHats.Sort(delegate (int x, int y) { return x.CompareTo(y); });
        _prevHat = _playerInfo.hat;
        if (_prevHat != HatType.None)
        {
            _unlockedHats.Remove((int)_prevHat);
            _unlockedHats.Insert(0, (int)_prevHat);
        }
        _unlockedHats.Remove(190);
        _unlockedHats.Insert(0, 190);

        _selectedHatsIndex = 0;
        // Index 1 is the top-right cell, which holds the second list entry, so when a hat other
        // than 190 is worn the cursor starts on it.
        _selectedIndex = 1;
        for (int i = 0; i < _selectedHats.Length; i++)
        {
            _selectedHats[i] = (HatType)_unlockedHats[i];
        }
        _progressText.text = $"{LocUtils.Translate("PAGE")} 1/{_unlockedHats.Count/4}";
        // Handles from an earlier open are cleared, since LateUpdate treats any non-null handle as
        // an animation still running.
        _changePageRoutine = null;
        _openRoutine = null;
        // OpenRoutine scales from zero up to this inherited _initScale.
        transform.localScale = _initScale;

        SetupHatOptions();
        // Selecting also calls _player.SetHat, so opening immediately previews the hat under the
        // cursor.
        SetSelection(_activeHatOptions[_selectedIndex]);
        UIManager.RefreshPlatformIcons(this, null);
        _openTime = Time.time;

        _openRoutine = StartCoroutine(OpenRoutine(true));
    }

    void OnDisable()
    {
        // Counts the stat only when the widget stayed open past _tooLongInHatSelectTime seconds.
        if (Singleton<PlatformServices>.DoesExist() && Time.time > _openTime + _tooLongInHatSelectTime)
        {
            PlatformServices.GetGameSave().UpdateStat(GameStats.HeldUpGamePickingHat, 1);
        }
        // Each manager is checked for existence before use, so the rest of the cleanup still runs
        // when one is absent.
        if (AutoSingleton<UIManager>.DoesExist())
        {
            UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens.RemoveRequestsWithContext(this);
        }
        if (Singleton<GameEvents>.DoesExist())
        {
            GameEvents.RemoveListener<GameEventPlayerDestroyed>(OnPlayerDeath);
        }
        // Clearing the selection first moves the highlight cursor back under _hatSlotLayout, so
        // destroying the options below does not destroy the cursor with them.
        SetSelection(null);
        for (int i = 0; i < _activeHatOptions.Count; i++)
        {
            // Unity's overloaded null check skips options already destroyed, such as outgoing ones
            // removed at the end of a page slide.
            if (_activeHatOptions[i])
            {
                Destroy(_activeHatOptions[i].gameObject);
            }
        }
        for (int i = 0; i < _outHatOptions.Count; i++)
        {
            if (_outHatOptions[i])
            {
                Destroy(_outHatOptions[i].gameObject);
            }
        }

        _activeHatOptions.Clear();
        _outHatOptions.Clear();
    }

    private void OnPlayerDeath(GameEventPlayerDestroyed gameEvent)
    {
        // Only the owner's death matters. With no animation running it plays the close; if one is
        // already running the widget is hidden at once instead of starting a second routine.
        if (gameEvent.GetPlayer() == _player)
        {
            if (_openRoutine == null)
            {
                _openRoutine = StartCoroutine(OpenRoutine(false));
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    void SetupHatOptions()
    {
        // Only the list is cleared; during a page change the previous option objects are still
        // referenced from _outHatOptions, which destroys them after they slide out.
        _activeHatOptions.Clear();

        for (int i = 0; i < _selectedHats.Length; ++i)
        {
            WidgetHatOption hatOption = Instantiate(_hatOptionTemplate, _activeHatOptionsRoot);
            hatOption.gameObject.SetActive(true);
            hatOption.transform.ResetLocals(WadeUtils.ResetType.All);
            // Each option starts on its center-block slot; OpenRoutine and TweenSlotsRoutine move
            // it afterwards.
            hatOption.transform.position = _hatSlots[_centerGridIndices[i]].transform.position;
            // The second argument is whether the save records this hat as worn before.
            hatOption.SetHat(_selectedHats[i], _playerInfo.saveData.HasWornHat(_selectedHats[i]));
            hatOption.SetColor(_hatOptionColors[i]);
            hatOption.SetSelected(false);

            _activeHatOptions.Add(hatOption);
        }
    }

    public void SetPlayer(Player player)
    {
        _player = player;
        _playerInfo = player.GetInfo();
    }

    /// <summary>
    /// For a real option it marks it selected, shows it as worn, puts the hat on the player as a
    /// preview, reparents the cursor onto the option sized to match, and starts a scale tween on
    /// every active option so the chosen one grows to full size while the rest shrink to
    /// _nonSelectScaleMod. Null only deselects and detaches the cursor.
    /// </summary>
    private void SetSelection(WidgetHatOption hatOption)
    {
        if (_selectedOption)
        {
            _selectedOption.SetSelected(false);
        }
        _selectedOption = hatOption;

        if (hatOption)
        {
            hatOption.SetSelected(true);
            hatOption.SetHat(hatOption.GetHatType(), true);
            _player.SetHat(hatOption.GetHatType());
            _highlightCursor.SetParent(hatOption.transform);
            // After SetParent the cursor is the last child, so childCount - 2 moves it one step
            // earlier, under the option's final child in draw order.
            _highlightCursor.SetSiblingIndex(hatOption.transform.childCount - 2);
            _highlightCursor.ResetLocals(WadeUtils.ResetType.All);
            _highlightCursor.anchoredPosition = Vector2.zero;
            _highlightCursor.sizeDelta = hatOption.rectTransform.sizeDelta;

            for (int i = 0; i < _activeHatOptions.Count; ++i)
            {
                StartCoroutine(SelectSizeTweenRoutine(_activeHatOptions[i], hatOption == _activeHatOptions[i]));
            }
        }
        else
        {
            _highlightCursor.SetParent(_hatSlotLayout);
            _highlightCursor.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Runs after the base class's follow positioning. Action1 confirms and closes, Action2
    /// restores the hat worn on opening and closes, bumpers change page, and the left stick moves
    /// the cursor within the 2x2 page.
    /// </summary>
    protected override void LateUpdate()
    {
        base.LateUpdate();
        if (_playerInfo)
        {
            bool opening = _openRoutine != null;
            bool changePage = _changePageRoutine != null;
            // The cooldown gates stick and bumper input only; confirm and cancel ignore it.
            bool canInput = Time.time - _lastInputTime >= Tweakables.UI.inputCooldownTime;
            bool isLive = GameManager.GSM.IsInState(GameStateType.PauseMenu);

            // Input is ignored during animations and while the pause menu is on top.
            bool busy = opening || changePage || isLive;
            if (busy)
            {
                return;
            }

            if (_playerInfo.inputDevice.Action1.WasPressed)
            {
                // Confirm keeps the hat already previewed by SetSelection; in the hat shop
                // tutorial it also sets the progress flag.
                if(GameManager.GSM.IsStateActive(GameStateType.HatShopTutorial))
                {
                    AdventureManager.Progress.Set("HatShopHasEquippedHat", true);
                }

                _openRoutine = StartCoroutine(OpenRoutine(false));
            }
            else if (_playerInfo.inputDevice.Action2.WasPressed)
            {
                // Cancel undoes the preview by restoring the hat recorded in OnEnable.
                _player.SetHat(_prevHat);
                _openRoutine = StartCoroutine(OpenRoutine(false));
            }
            else if (_changePageRoutine == null)
            {
                if (canInput)
                {
                    if (_playerInfo.inputDevice.RightBumper.WasPressed)
                    {
                        _changePageRoutine = StartCoroutine(ChangePageRoutine(PageDirection.Right));
                    }
                    else if (_playerInfo.inputDevice.LeftBumper.WasPressed)
                    {
                        _changePageRoutine = StartCoroutine(ChangePageRoutine(PageDirection.Left));
                    }
                    else
                    {
                        Vector2 input = _player.GetInput().GetLeftStick();
                        // A 0.3 magnitude deadzone; the larger axis decides between horizontal and
                        // vertical movement.
                        if (input.magnitude > 0.3f)
                        {
                            if (Mathf.Abs(input.x) > Mathf.Abs(input.y))
                            {
                                if (input.x > 0)
                                {
                                    // Moving right from the left column steps to the right column;
                                    // from the right column it returns to the left column of the
                                    // same row and pages right, so index 3 becomes 2 on the next
                                    // page.
                                    if (_selectedIndex % 2 == 0)
                                    {
                                        _selectedIndex += 1;
                                    }
                                    else
                                    {
                                        _selectedIndex -= 1;
                                        _changePageRoutine = StartCoroutine(ChangePageRoutine(PageDirection.Right));
                                    }
                                }
                                else if (input.x < 0)
                                {
                                    // Mirror case: from the right column step left; from the left
                                    // column go to the right column and page left, so index 0
                                    // becomes 1 on the previous page.
                                    if (_selectedIndex % 2 != 0)
                                    {
                                        _selectedIndex -= 1;
                                    }
                                    else
                                    {
                                        _selectedIndex += 1;
                                        _changePageRoutine = StartCoroutine(ChangePageRoutine(PageDirection.Left));
                                    }
                                }
                            }
                            else
                            {
                                // Vertical input only moves between the top pair (0, 1) and bottom
                                // pair (2, 3) and stops at the edges; it never changes page.
                                if (input.y > 0 && _selectedIndex >= 2)
                                {
                                    _selectedIndex -= 2;
                                }
                                else if (input.y < 0 && _selectedIndex < 2)
                                {
                                    _selectedIndex += 2;
                                }
                            }
                            _lastInputTime = Time.time;
                            // StartCoroutine runs a routine up to its first yield, so when a page
                            // change has just begun, PageInRoutine has already filled
                            // _activeHatOptions with the new page's options.
                            SetSelection(_activeHatOptions[_selectedIndex]);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scales the widget between zero and _initScale over _openTimer seconds along the shared
    /// bounce curve; LerpUnclamped lets curve values beyond 1 take effect on opening, while closing
    /// clamps 1 - alpha to 0..1. A close ends by deactivating the object, which runs OnDisable.
    /// </summary>
    IEnumerator OpenRoutine(bool open)
    {
        float timer = 0;

        while (timer < _openTimer)
        {
            timer += Time.deltaTime;
            
            float alpha = Tweakables.Common.bounceOverCurve.Evaluate(timer / _openTimer);
            if (!open)
            {
                alpha = Mathf.Clamp01(1 - alpha);
            }
            for (int i = 0; i < _activeHatOptions.Count; ++i)
            {
                // Keeps each option on its center-block slot on every frame of the scale
                // animation.
                _activeHatOptions[i].transform.position = _hatSlots[_centerGridIndices[i]].transform.position;
            }
            transform.localScale = Vector3.LerpUnclamped(Vector3.zero, _initScale, alpha);
            yield return null;
        }
        if (!open)
        {
            gameObject.SetActive(false);
        }
        _openRoutine = null;
    }

    /// <summary>
    /// Moves the page offset, then starts the out slide and the in slide together; it waits only on
    /// the in slide, whose duration matches the out slide, then restarts the input cooldown and
    /// clears its handle so LateUpdate accepts input again.
    /// </summary>
    IEnumerator ChangePageRoutine(PageDirection direction)
    {
        _selectedHatsIndex += ((direction == PageDirection.Right) ? 4 : -4);
        SetPageNumberText();

        StartCoroutine(PageOutRoutine(direction));
        yield return StartCoroutine(PageInRoutine(direction));

        _lastInputTime = Time.time;
        _changePageRoutine = null;
    }

    void SetPageNumberText()
    {
        int totalPages = _unlockedHats.Count / 4;
        // The offset in steps of four is wrapped into the page count: with 12 hats and
        // _selectedHatsIndex -4, -4 / 4 = -1 and Mathf.Repeat(-1, 3) = 2, so the text shows page
        // 3/3.
        int currentPage = (int)Mathf.Repeat(_selectedHatsIndex / 4, totalPages) + 1;
        string pageText = $"{LocUtils.Translate("PAGE")} {currentPage}/{_unlockedHats.Count/4}";
        _progressText.text = pageText;
    }

    /// <summary>
    /// Slides the current options from the center block to the left block when paging right, or to
    /// the right block when paging left, then destroys them.
    /// </summary>
    IEnumerator PageOutRoutine(PageDirection direction)
    {
        RectTransform[] startSlots = new RectTransform[4];
        for (int i = 0; i < startSlots.Length; ++i)
        {
            startSlots[i] = _hatSlots[_centerGridIndices[i]];
        }

        RectTransform[] endSlots = new RectTransform[4];
        for (int i = 0; i < endSlots.Length; ++i)
        {
            int index = (direction == PageDirection.Right ? _leftGridIndices[i] : _rightGridIndices[i]);
            endSlots[i] = _hatSlots[index];
        }

        _outHatOptions.Clear();
        // The list gets its own copies of the references, so SetupHatOptions clearing
        // _activeHatOptions for the incoming page does not lose them.
        _outHatOptions.AddRange(_activeHatOptions);
        yield return StartCoroutine(TweenSlotsRoutine(startSlots, endSlots, _outHatOptions));

        for (int i = 0; i < _outHatOptions.Count; ++i)
        {
            Destroy(_outHatOptions[i].gameObject);
        }
    }

    /// <summary>
    /// Refills _selectedHats for the new offset, wrapping past either end of the list: with 12 hats
    /// and offset -4, position 0 reads entry 8. It then builds and selects the new options and
    /// slides them from the opposite side block into the center.
    /// </summary>
    IEnumerator PageInRoutine(PageDirection direction)
    {
        for (int i = 0; i < _selectedHats.Length; ++i)
        {
            int index = _selectedHatsIndex + i;
            while (index >= _unlockedHats.Count)
            {
                index -= _unlockedHats.Count;
            }
            while (index < 0)
            {
                index += _unlockedHats.Count;
            }
            _selectedHats[i] = (HatType)_unlockedHats[index];
        }

        SetupHatOptions();
        // Keeps the cursor cell chosen before the change, as already adjusted by the stick
        // handler.
        SetSelection(_activeHatOptions[_selectedIndex]);

        RectTransform[] startSlots = new RectTransform[4];
        for (int i = 0; i < startSlots.Length; ++i)
        {
            int index = (direction == PageDirection.Right ? _rightGridIndices[i] : _leftGridIndices[i]);
            startSlots[i] = _hatSlots[index];
        }

        RectTransform[] endSlots = new RectTransform[4];
        for (int i = 0; i < endSlots.Length; ++i)
        {
            endSlots[i] = _hatSlots[_centerGridIndices[i]];
        }

        yield return StartCoroutine(TweenSlotsRoutine(startSlots, endSlots, _activeHatOptions));
    }

    /// <summary>
    /// Moves each option from its start slot to its end slot over _changePageTime along the bounce
    /// curve; slot positions are read on every frame, and index i of both arrays belongs to
    /// hatOptions[i].
    /// </summary>
    IEnumerator TweenSlotsRoutine(RectTransform[] startSlots, RectTransform[] endSlots, List<WidgetHatOption> hatOptions)
    {
        float timer = 0;
        while (timer < _changePageTime)
        {
            timer += Time.deltaTime;
            for (int i = 0; i < hatOptions.Count; ++i)
            {
                float alpha = Tweakables.Common.bounceOverCurve.Evaluate(timer / _changePageTime);
                hatOptions[i].transform.position = Vector3.LerpUnclamped(startSlots[i].transform.position, endSlots[i].transform.position, alpha);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Scales one option from its current scale toward 1 when selected or _nonSelectScaleMod
    /// otherwise, so a tween interrupted by a new selection resumes from where it stopped.
    /// </summary>
    IEnumerator SelectSizeTweenRoutine(WidgetHatOption hatOption, bool selected)
    {
        Vector3 startScale = hatOption.transform.localScale;
        Vector3 endScale = selected ? Vector3.one : (Vector3.one * _nonSelectScaleMod);
        float timer = 0;
        while (timer < _changePageTime)
        {
            timer += Time.deltaTime;
            // The option can be destroyed mid-tween by the end of a page slide or by OnDisable;
            // the routine stops then.
            if (!hatOption)
            {
                yield break;
            }
            float alpha = Tweakables.Common.bounceOverCurve.Evaluate(timer / _changePageTime);
            hatOption.transform.localScale = Vector3.LerpUnclamped(startScale, endScale, alpha);
            yield return null;
        }
    }
}
