/*
 * Shows a browsable catalogue of hats, characters or skins inside a book object in the world for
 * one player. SpawnWidget places it under the trigger's book canvas, and assigning bookTrigger
 * records the book's starting pose. OnEnable builds the unlock list for the trigger's type, lays
 * it out three slots per row, selects a slot and flies the book in front of the camera. Update
 * moves the selection under a cooldown and closes on cancel or when no human player is bound.
 * LateUpdate renders the widget's camera into a texture on the child book. Closing flies the book
 * back and then disables the component.
 */
using DG.Tweening;
using InControl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WidgetUnlockBook : EvreNix
{
    /// <summary>
    /// _changeSelectionTime drives both the scroll and the slot scale tweens. Slots that are not
    /// selected shrink to _nonSelectScaleMod.
    /// </summary>
    [SerializeField]
    private float _changeSelectionTime = 0.25f,
    _nonSelectScaleMod = 0.9f;

    private RenderTexture _rt;
    private Transform _book;
    private UnlockBookTrigger _bookTrigger;
    /// <summary>
    /// The book is the trigger's parent. Its world position, world rotation and local scale are
    /// saved as the pose the snap-out returns to. SpawnWidget assigns this before activating the
    /// widget, and OnEnable reads it.
    /// </summary>
    public UnlockBookTrigger bookTrigger
    {
        get
        {
            return _bookTrigger;
        }
        set
        {
            _bookTrigger = value;
            _book = _bookTrigger.transform.parent;
            _bookInitPos = _book.position;
            _bookInitRot = _book.rotation;
            _bookInitScale = _book.localScale;
        }
    }

    [SerializeField]
    private RectTransform _unlockPane;
    /// <summary>
    /// Rows come from SetUnlocks and are destroyed in OnDisable. _activeSlots holds the slots in
    /// unlock order, which is the order the selection index uses.
    /// </summary>
    private List<RectTransform> _activeRows = new List<RectTransform>();
    [SerializeField]
    private RectTransform _selectedCursor;
    [SerializeField]
    private TextMeshProUGUI _pageName;
    /// <summary>
    /// Index into _activeSlots; it keeps its value across enables.
    /// </summary>
    private int _selectedIndex;

    [SerializeField]
    private TextMeshProUGUI _selectedName;
    [SerializeField]
    private TextMeshProUGUI _selectedDescription;
    [SerializeField]
    private Image _selectedIcon;

    [SerializeField]
    private RectTransform _rowTemplate;
    [SerializeField]
    private WidgetUnlockBookSlot _slotTemplate;
    private List<WidgetUnlockBookSlot> _activeSlots = new List<WidgetUnlockBookSlot>();
    private PlayerInfo _playerInfo;
    private ScrollRect _scrollRect;

    [SerializeField]
    private float _bookArcHeight = 0.7f,
        _bookSnapTime = 0.7f;
    private Vector3 _bookInitPos = Vector3.zero;
    private Quaternion _bookInitRot = Quaternion.identity;
    /// <summary>
    /// When snapped in, the book sits 1.15 units along the camera's forward axis, rotated by (90,
    /// 180, 0) relative to the camera.
    /// </summary>
    private Vector3 _bookInitScale = Vector3.one,
        _bookPosOffset = new Vector3(0f, 0f, 1.15f),
        _bookRotOffset = new Vector3(90f, 180f, 0f);
    /// <summary>
    /// Set when a snap finishes: true after a snap-in, which makes Update keep the book in front of
    /// the camera every frame.
    /// </summary>
    private bool _bookSnapped = false;

    public void SetPlayer(Player player)
    {
        _playerInfo = player.GetInfo();
    }

    private void Awake()
    {
        // This child camera renders the page into _rt in LateUpdate.
        camera = GetComponentInChildren<Camera>();
        _scrollRect = GetComponentInChildren<ScrollRect>();
        // The templates stay hidden; each clone is activated explicitly when it is created.
        _rowTemplate.gameObject.SetActive(false);
        _slotTemplate.gameObject.SetActive(false);
    }
    public static WidgetUnlockBook SpawnWidget(Player player, UnlockBookTrigger bookTrigger)
    {
        WidgetUnlockBook widgetUnlockBook = Tweakables.UI.unlockBookPrefab.Spawn(bookTrigger.GetBookCanvas().transform);
        widgetUnlockBook.SetPlayer(player);
        widgetUnlockBook.bookTrigger = bookTrigger;
        widgetUnlockBook.gameObject.SetActive(true);
        widgetUnlockBook.transform.ResetLocals(WadeUtils.ResetType.LOCAL_POS_ROT_SCALE);
        widgetUnlockBook.rectTransform.sizeDelta = Vector2.zero;

        return widgetUnlockBook;
    }

    private void OnEnable()
    {
        // Clears the handle so SetSelection does not stop a stale coroutine left from a previous
        // opening.
        _changeSelectionRoutine = null;
        bookTrigger.GetBookCanvas().worldCamera = camera;

        List<UnlockReward> unlocks = new List<UnlockReward>();
        switch (bookTrigger.GetUnlockType())
        {
            case UnlockType.Hat:
                // Hats list every HatType except None and Random, in enum order.
                foreach(HatType hatType in Enum.GetValues(typeof(HatType)))
                {
                    if(hatType != HatType.None && hatType != HatType.Random) { unlocks.Add(new UnlockReward(UnlockType.Hat, hatType)); }
                }
                break;
            case UnlockType.Character:
            case UnlockType.Skin:
                foreach (SkinData skinData in PlayerManager.GetSkinData())
                {
                    // A skin whose type name matches its character name counts as that character's
                    // base look and goes in the Character book. Every other skin goes in the Skin
                    // book.
                    bool characterSkin = skinData.GetCharacter().ToString() == skinData.GetSkinType().ToString(),
                        addSkin = characterSkin && bookTrigger.GetUnlockType() == UnlockType.Character,
                        addCostume = !characterSkin && bookTrigger.GetUnlockType() == UnlockType.Skin;

                    if (addSkin || addCostume) { unlocks.Add(new UnlockReward(characterSkin ? UnlockType.Character : UnlockType.Skin, skinData)); }
                }
                break;
        }

        // The title is the type name in capitals plus "S"; for example, Hat becomes "HATS".
        _pageName.text = bookTrigger.GetUnlockType().ToString().ToUpper() + "S";

        SetUnlocks(unlocks);
        // Needs at least one unlock and a _selectedIndex within range; otherwise this indexing
        // throws.
        SetSelection(_activeSlots[_selectedIndex]);

        _bookSnapRoutine = StartCoroutine(BookSnapRoutine(true));
    }

    private void Update()
    {
        // Only a bound human player steers the book. Otherwise the book closes as soon as no snap
        // is running.
        if(_playerInfo && _playerInfo.IsHuman())
        {
            Vector2 leftStickInput = _playerInfo.inputDevice.LeftStick;
            // The cooldown blocks cancel as well as navigation.
            if (_inputCooldownRoutine == null)
            {
                if (_playerInfo.inputDevice.Action2.WasPressed) { Close(); }
                else if (leftStickInput.magnitude > 0.3f)
                {
                    int changeI = _selectedIndex;
                    // Slots form a three-column grid. A horizontal push moves by one and wraps
                    // across rows, so right from index 2 gives 3. A vertical push moves by three
                    // only when a slot exists there. For example, with 8 slots, down from 4
                    // reaches 7, but down from 5 does not move.
                    if(Mathf.Abs(leftStickInput.x) > Mathf.Abs(leftStickInput.y))
                    {
                        if (leftStickInput.x > 0f) { changeI++; }
                        else if (leftStickInput.x < 0f) { changeI--; }
                    }
                    else if(leftStickInput.y > 0f && _selectedIndex >= 3) { changeI -= 3; }
                    else if (leftStickInput.y < 0f && _selectedIndex < _activeSlots.Count - 3) { changeI += 3; }
                    // The clamp keeps the index between 0 and the last slot. Left from 0 becomes
                    // -1, which clamps back to 0, so the selection does not change and no cooldown
                    // starts.
                    changeI = Mathf.Clamp(changeI, 0, _activeSlots.Count - 1);
                    if (_selectedIndex != changeI)
                    {
                        _inputCooldownRoutine = StartCoroutine(InputCooldownRoutine());
                        _selectedIndex = changeI;
                        SetSelection(_activeSlots[_selectedIndex]);
                    }
                }
            }
            // After snapping in, the book is re-placed every frame so it stays fixed in view while
            // the camera moves.
            if(_bookSnapped && _bookSnapRoutine == null)
            {
                Transform camTransform = CameraManager.instance.transform;
                _book.position = camTransform.position + (camTransform.rotation * _bookPosOffset);
                _book.rotation = camTransform.rotation * Quaternion.Euler(_bookRotOffset);
            }
        }
        else
        {
            if (_bookSnapRoutine == null) { Close(); }
        }
    }

    [ContextMenu("Close")]
    public void Close()
    {
        if (_bookSnapRoutine != null) { StopCoroutine(_bookSnapRoutine); }
        _bookSnapRoutine = StartCoroutine(BookSnapRoutine(false));
    }

    private Coroutine _inputCooldownRoutine;
    private IEnumerator InputCooldownRoutine()
    {
        // WaitForSeconds uses scaled time. Clearing the handle is what lets Update accept input
        // again.
        yield return new WaitForSeconds(Tweakables.UI.inputCooldownTime);

        _inputCooldownRoutine = null;
    }

    private Coroutine _changeSelectionRoutine;
    /// <summary>
    /// Recomputes the chosen slot's lock state: hats from the bound player's save, characters and
    /// skins from the game save. A locked slot shows "???" and a black icon, while the description
    /// is always shown. The cursor is moved into the slot, the scroll restarts, and every slot gets
    /// a scale tween.
    /// </summary>
    private void SetSelection(WidgetUnlockBookSlot slot)
    {
        bool unlocked = false;
        switch(slot.GetUnlock().unlockType)
        {
            case UnlockType.Hat:
                unlocked = _playerInfo.saveData.IsHatUnlocked(slot.GetUnlock().hatType);
                break;
            case UnlockType.Character:
                unlocked = PlatformServices.GetGameSave().IsCharacterUnlocked(slot.GetUnlock().skinData.GetCharacter());
                break;
            case UnlockType.Skin:
                unlocked = PlatformServices.GetGameSave().GetUnlockedSkinTypes().Contains(slot.GetUnlock().skinData.GetSkinType());
                break;
        }
        slot.SetUnlocked(unlocked);

        _selectedName.text = unlocked ? slot.GetUnlock().GetName() : "???";
        _selectedIcon.sprite = slot.GetUnlock().GetSprite();
        _selectedIcon.color = unlocked ? Color.white : Color.black;
        _selectedDescription.text = slot.GetUnlock().description;

        _selectedCursor.SetParent(slot.transform);
        _selectedCursor.ResetLocals(WadeUtils.ResetType.LOCAL_POS_ROT_SCALE);
        _selectedCursor.anchoredPosition = Vector2.zero;
        _selectedCursor.sizeDelta = slot.rectTransform.sizeDelta;

        if (_changeSelectionRoutine != null) { StopCoroutine(_changeSelectionRoutine); }
        _changeSelectionRoutine = StartCoroutine(ChangeSelectionRoutine());

        // The selected slot is found through _selectedIndex, so callers pass
        // _activeSlots[_selectedIndex].
        for (int i = 0; i < _activeSlots.Count; i++) { StartCoroutine(SelectSizeTweenRoutine(_activeSlots[i], _activeSlots[_selectedIndex] == _activeSlots[i])); }
    }
    private IEnumerator ChangeSelectionRoutine()
    {
        Vector2 startNormalizedPos = _scrollRect.normalizedPosition;
        // Scrolls so the selected row shows: 12 slots give 4 rows, and index 7 is row 2, so y = 1
        // - 2/3 ≈ 0.33. A single row stays at the top.
        Vector2 endNormalizedPos = Vector2.up * (((_activeSlots.Count + 2) / 3) > 1 ? 1f - ((float)(_selectedIndex / 3) / (((_activeSlots.Count + 2) / 3) - 1)) : 1f);

        float timer = 0f;
        while(timer < _changeSelectionTime)
        {
            timer += Time.deltaTime;
            // Lerp clamps its factor, so the final frame lands on endNormalizedPos even when the
            // timer overshoots.
            _scrollRect.normalizedPosition = Vector2.Lerp(startNormalizedPos, endNormalizedPos, timer / _changeSelectionTime);
            yield return null;
        }
        _scrollRect.normalizedPosition = endNormalizedPos;

        _changeSelectionRoutine = null;
    }
    private IEnumerator SelectSizeTweenRoutine(WidgetUnlockBookSlot slot, bool selected)
    {
        Vector3 startScale = slot.transform.localScale, endScale = selected ? Vector3.one : Vector3.one * _nonSelectScaleMod;
        float timer = 0f;
        while (timer < _changeSelectionTime)
        {
            timer += Time.deltaTime;
            // Clamping the timer keeps the curve from being evaluated past 1 on the last frame.
            timer = Mathf.Clamp(timer, 0f, _changeSelectionTime);

            float alpha = Tweakables.Common.bounceOverCurve.Evaluate(timer / _changeSelectionTime);

            slot.transform.localScale = Vector3.LerpUnclamped(startScale, endScale, alpha);
            yield return null;
        }
    }

    private Coroutine _bookSnapRoutine = null;
    /// <summary>
    /// Over _bookSnapTime, the book moves along a straight lerp raised by
    /// sin(alpha·π)·_bookArcHeight. With the default height of 0.7, it peaks 0.7 units above the
    /// line at alpha 0.5 and has no lift at either end. Rotation and scale are lerped too, and
    /// blend shape 0 on both books goes to 0 when snapping in or 100 when snapping out.
    /// </summary>
    private IEnumerator BookSnapRoutine(bool snapIn)
    {
        Transform camTransform = CameraManager.instance.transform;
        Vector3 camFrontPos = camTransform.position + (camTransform.rotation * _bookPosOffset);

        Vector3 startPos = _book.position, endPos = snapIn ? camFrontPos : _bookInitPos;

        Quaternion camFrontRot = camTransform.rotation * Quaternion.Euler(_bookRotOffset);

        Quaternion startRot = _book.rotation, endRot = snapIn ? camFrontRot : _bookInitRot;

        Vector3 startScale = _book.localScale, endScale = snapIn ? Vector3.one : _bookInitScale;

        float startBlend = _bookTrigger.GetParentBook().GetBlendShapeWeight(0),
            endBlend = snapIn ? 0f : 100f;

        float timer = 0f;
        while (timer < _bookSnapTime)
        {
            timer += Time.deltaTime;

            if (snapIn)
            {
                // During a snap-in, the target follows the camera each frame, so a moving camera
                // is still reached.
                endPos = camTransform.position + (camTransform.rotation * _bookPosOffset);

                endRot = camTransform.rotation * Quaternion.Euler(_bookRotOffset);
            }

            float alpha = Mathf.Clamp01(timer / _bookSnapTime);

            Vector3 currentPos = Vector3.Lerp(startPos, endPos, alpha);
            currentPos.y += (Mathf.Sin(alpha * Mathf.PI) * _bookArcHeight);
            _book.position = currentPos;
            _book.rotation = Quaternion.Lerp(startRot, endRot, alpha);
            _book.localScale = Vector3.Lerp(startScale, endScale, alpha);

            float bookBlend = Mathf.Lerp(startBlend, endBlend, alpha);
            _bookTrigger.GetParentBook().SetBlendShapeWeight(0, bookBlend);
            _bookTrigger.GetChildBook().SetBlendShapeWeight(0, bookBlend);

            yield return null;
        }
        _bookSnapped = snapIn;
        _bookSnapRoutine = null;
        // Disabling after a snap-out stops Update and LateUpdate and runs OnDisable, which removes
        // the rows.
        if (!snapIn) { enabled = false; }
    }

    public void SetUnlocks(List<UnlockReward> unlocks)
    {
        // Each third unlock starts a new row, and each slot goes into the newest row. For example,
        // 7 unlocks create 3 rows holding 3, 3 and 1 slots.
        for (int i = 0; i < unlocks.Count; i++)
        {
            if (i % 3 == 0)
            {
                RectTransform newRow = Instantiate(_rowTemplate, _unlockPane);
                newRow.SetAsLastSibling();
                newRow.gameObject.SetActive(true);
                _activeRows.Add(newRow);
            }

            WidgetUnlockBookSlot slot = Instantiate(_slotTemplate, _activeRows.Last());
            slot.transform.SetAsLastSibling();
            slot.gameObject.SetActive(true);
            slot.SetUnlock(unlocks[i]);

            // The hat check reads _playerInfo.saveData, so the first human player is used when
            // none is bound.
            if(!_playerInfo) { _playerInfo = PlayerManager.GetPlayerInfos().FirstOrDefault(p => p.IsHuman()); }

            bool unlocked = false;
            switch (slot.GetUnlock().unlockType)
            {
                case UnlockType.Hat:
                    unlocked = _playerInfo.saveData.IsHatUnlocked(slot.GetUnlock().hatType);
                    break;
                case UnlockType.Character:
                    unlocked = PlatformServices.GetGameSave().IsCharacterUnlocked(slot.GetUnlock().skinData.GetCharacter());
                    break;
                case UnlockType.Skin:
                    unlocked = PlatformServices.GetGameSave().IsSkinTypeUnlocked(slot.GetUnlock().skinData.GetSkinType());
                    break;
            }
            slot.SetUnlocked(unlocked);

            _activeSlots.Add(slot);
        }
    }

    private void LateUpdate()
    {
        // The render texture is rebuilt with a 32-bit depth buffer whenever it is missing or no
        // longer matches the camera's pixel size. The camera is rendered manually into it and then
        // detached from it.
        if(_rt == null || _rt.width != camera.pixelWidth || _rt.height != camera.pixelHeight) { _rt = new RenderTexture(camera.pixelWidth, camera.pixelHeight, 32); }
        camera.targetTexture = _rt;
        camera.Render();
        // This sets the texture on the child book's second shared material, which changes it for
        // every renderer sharing that material. The renderer needs at least two materials.
        bookTrigger.GetChildBook().sharedMaterials[1].mainTexture = _rt;
        camera.targetTexture = null;

        // The child book copies the parent's blend weight every frame.
        bookTrigger.GetChildBook().SetBlendShapeWeight(0, bookTrigger.GetParentBook().GetBlendShapeWeight(0));
    }

    private void OnDisable()
    {
        // The cursor is moved back under the widget first, because it is parented to a slot and
        // would be destroyed with the rows.
        _selectedCursor.SetParent(transform, false);
        for (int i = 0; i < _activeRows.Count; i++) { Destroy(_activeRows[i].gameObject); }
        _activeRows.Clear();
        _activeSlots.Clear();
    }
}
