/*
 * Runs the name-pick stage of a player slot as a scrolling vertical list: a new-name entry, a
 * default "Player N" entry when the save has no name, and one entry per player save. Each enable
 * destroys the previous entries, rebuilds the list and snaps the highlight to the first entry.
 * Update moves the selection with the left stick under a cooldown and confirms with Action1,
 * refusing names another human player already uses. Confirming either switches the slot to NewName
 * or applies the chosen save and moves on to PickCharacter.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System.Collections;
using System.Collections.Generic;

public class WidgetPlayerSelectPickName : EvreNix {
    [SerializeField] RectTransform _nameOptionsRect;
    [FormerlySerializedAs("_nameOptionLayout")]
    [SerializeField] WidgetPlayerSelectPickNameOption _nameOptionTemplate;
    [SerializeField] WidgetPlayerSelectPickNameOption _newNameOption;

    [SerializeField] ScaleTween _highlightTween;
    Image _highlightImage;

    [SerializeField] float _changeSelectionTime = 0.15f;
    [SerializeField] AnimationCurve _changeSelectionCurve = new AnimationCurve();

    [SerializeField] Color _highlightOpenColor = Color.green;
    [SerializeField] Color _highlightUsedColor = Color.red;

    List<WidgetPlayerSelectPickNameOption> _nameOptions = new List<WidgetPlayerSelectPickNameOption>();
    VerticalLayoutGroup _nameOptionLayout;
    ScrollRect _scrollRect;
    Coroutine _changeSelectionRoutine;

    WidgetPlayerSlot _ownerSlotWidget;

    int _selectedIndex;

    float _lastInputTime;

    public void SetOwnerSlot(WidgetPlayerSlot ownerSlotWidget) {
        _ownerSlotWidget = ownerSlotWidget;
    }
    /// <summary>
    /// Awake runs before OnEnable, so the highlight image, scroll rect and layout are found before
    /// OnEnable first uses them.
    /// </summary>
    void Awake() {
        _highlightImage = _highlightTween.GetComponent<Image>();
        _scrollRect = GetComponentInChildren<ScrollRect>(true);
        _nameOptionLayout = _nameOptionsRect.GetComponent<VerticalLayoutGroup>(true);
        // The template stays inactive and is only cloned; each clone is activated when it is
        // added.
        _nameOptionTemplate.gameObject.SetActive(false);
    }
    void OnEnable() {
        // The highlight is moved back under this object first, because it may still be a child of
        // an option that is about to be destroyed.
        _highlightTween.transform.SetParent(transform);

        for (int i = 0; i < _nameOptions.Count; i++) {
            // _newNameOption is a serialized object reused on every enable, so only the cloned
            // entries are destroyed.
            if (_nameOptions[i] != _newNameOption) {
                Destroy(_nameOptions[i].gameObject);
            }
        }
        _nameOptions.Clear();

        SetupNameWidgets(_ownerSlotWidget.GetPlayerInfo());

        _selectedIndex = 0;
        _lastInputTime = 0;

        ShowSelectionInstant(_nameOptions[_selectedIndex]);
    }
    void Update() {
        // At most one stick move is taken per Tweakables.UI.inputCooldownTime seconds, timed from
        // the last move. _lastInputTime of 0 lets the first frame act.
        bool canTakeInput = Time.time - _lastInputTime >= Tweakables.UI.inputCooldownTime;
        PlayerInfo playerInfo = _ownerSlotWidget.GetPlayerInfo();

        if (playerInfo && playerInfo.HasInputDevice() && canTakeInput) {
            Vector2 inputVec = playerInfo.inputDevice.LeftStick.Vector;
            // A tilt past 0.3 moves one step. Pushing up (positive y) lowers the index, and Repeat
            // wraps it, so up from the first entry lands on the last.
            if (Mathf.Abs(inputVec.y) > 0.3f) {
                _selectedIndex += (int)Mathf.Sign(-inputVec.y);
                _selectedIndex = (int)Mathf.Repeat(_selectedIndex, _nameOptions.Count);

                bool alreadyOwnName = false;
                string nameToCheck = _nameOptions[_selectedIndex].GetText().text;

                List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
                for (int i = 0; i < playerInfos.Count; i++) {
                    if (playerInfos[i] != playerInfo && playerInfos[i].IsHuman() && playerInfos[i].saveData.GetName() == nameToCheck) {
                        alreadyOwnName = true;
                        break;
                    }
                }
                // The highlight takes the used color when another human player's save already has
                // this name, and the open color otherwise.
                _highlightImage.color = alreadyOwnName ? _highlightUsedColor : _highlightOpenColor;

                ShowSelection(_nameOptions[_selectedIndex]);
                GameSounds.PostEvent2D(GameSound.SFX_UI_Move);

                _lastInputTime = Time.time;
            }
            else if (playerInfo.inputDevice.Action1.WasPressed) {
                string chosenName = _nameOptions[_selectedIndex].GetText().text;

                bool alreadyOwnName = false;
                List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
                for (int i = 0; i < playerInfos.Count; i++) {
                    if (playerInfos[i] != playerInfo && playerInfos[i].IsHuman() && playerInfos[i].saveData.GetName() == chosenName) {
                        alreadyOwnName = true;
                        break;
                    }
                }

                // A taken name is refused with the deny sound and a highlight tween, and the
                // selection stays where it is.
                if (alreadyOwnName) {
                    GameSounds.PostEvent2D(GameSound.SFX_UI_Deny);
                    _highlightTween.Play();
                }
                else {
                    _highlightTween.transform.SetParent(transform);
                    GameSounds.PostEvent2D(GameSound.SFX_UI_Click);

                    WidgetPlayerSelectPickNameOption selectedOption = _nameOptions[_selectedIndex];
                    // The new-name entry hands the slot to the NewName state instead of applying a
                    // save.
                    if (selectedOption == _newNameOption) {
                        _ownerSlotWidget.SetState(WidgetPlayerSlot.SlotState.NewName);
                    }
                    else {
                        OnPickedName(playerInfo, chosenName);
                    }
                }
            }
        }
    }
    void SetupNameWidgets(PlayerInfo playerInfo) {
        // The new-name entry is always first, so index 0 and the initial highlight point at it.
        _nameOptions.Add(_newNameOption);

        if (string.IsNullOrEmpty(playerInfo.saveData.GetName())) {
            WidgetPlayerSelectPickNameOption defaultName = Instantiate(_nameOptionTemplate);
            defaultName.gameObject.SetActive(true);
            defaultName.transform.SetParent(_nameOptionsRect.transform);
            defaultName.transform.localScale = Vector3.one;

            // The label adds one to playerNumber, so playerNumber 0 shows as "Player 1".
            string name = "Player " + (playerInfo.playerNumber + 1);
            defaultName.GetText().text = name;

            _nameOptions.Add(defaultName);
        }

        _selectedIndex = 0;
        List<PlayerSave> allNames = PlatformServices.GetPlayerSaves();
        for (int i = 0; i < allNames.Count; i++) {
            WidgetPlayerSelectPickNameOption nameOption = Instantiate(_nameOptionTemplate);
            nameOption.gameObject.SetActive(true);
            nameOption.transform.SetParent(_nameOptionsRect.transform);
            nameOption.transform.localScale = Vector3.one;
            nameOption.GetText().text = allNames[i].GetName();

            if (playerInfo && !string.IsNullOrEmpty(playerInfo.saveData.GetName()) && allNames[i].GetName() == playerInfo.saveData.GetName()) {
                _selectedIndex = nameOption.transform.GetSiblingIndex();
            }
            _nameOptions.Add(nameOption);
        }
    }
    void ShowSelectionInstant(WidgetPlayerSelectPickNameOption nameOption) {
        // Sizes the content to fit every entry: the count times the template height, plus spacing
        // between neighbours. For example, 4 entries 40 high with spacing 10 give 4*40 + 3*10 =
        // 190.
        float targetHeight = (_nameOptions.Count * _nameOptionTemplate.rectTransform.sizeDelta.y);
        targetHeight += (_nameOptions.Count - 1) * _nameOptionLayout.spacing;
        _nameOptionsRect.sizeDelta = _nameOptionsRect.sizeDelta.SetY(targetHeight);

        _highlightTween.gameObject.SetActive(true);
        // The highlight is briefly a child of the layout so the option's anchored position can be
        // copied onto it. It is then reparented under the option, so it moves with the option when
        // the list scrolls.
        _highlightTween.rectTransform.SetParent(_nameOptionLayout.transform);
        _highlightTween.rectTransform.SetAsLastSibling();
        _highlightTween.rectTransform.localScale = Vector3.one;

        int optionIndex = nameOption.transform.GetSiblingIndex();

        // Maps the entry's sibling index to a scroll value from 1 at the top to 0 at the bottom:
        // with 5 entries, index 2 gives 1 - 2/4 = 0.5. This relies on the layout's child order
        // matching _nameOptions.
        _scrollRect.normalizedPosition = Vector2.up * (1f - (float)optionIndex / (_nameOptions.Count - 1));
        _highlightTween.rectTransform.anchoredPosition = nameOption.rectTransform.anchoredPosition;
        _highlightTween.rectTransform.SetParent(nameOption.transform);
    }
    void ShowSelection(WidgetPlayerSelectPickNameOption nameOption) {
        float targetHeight = (_nameOptions.Count * _nameOptionTemplate.rectTransform.sizeDelta.y);
        targetHeight += (_nameOptions.Count - 1) * _nameOptionLayout.spacing;
        _nameOptionsRect.sizeDelta = _nameOptionsRect.sizeDelta.SetY(targetHeight);

        _highlightTween.gameObject.SetActive(true);
        _highlightTween.rectTransform.SetParent(_nameOptionLayout.transform);
        _highlightTween.rectTransform.SetAsLastSibling();
        _highlightTween.rectTransform.localScale = Vector3.one;

        // A running animation is stopped first so that two routines never drive the scroll and the
        // highlight at once.
        if (_changeSelectionRoutine != null) {
            StopCoroutine(_changeSelectionRoutine);
        }
        _changeSelectionRoutine = StartCoroutine(ChangeSelectionRoutine(nameOption));
    }
    IEnumerator ChangeSelectionRoutine(WidgetPlayerSelectPickNameOption nameOption) {
        int optionIndex = nameOption.transform.GetSiblingIndex();

        Vector2 startScrollPos = _scrollRect.normalizedPosition;
        Vector2 startHighlightAnchor = _highlightTween.rectTransform.anchoredPosition;

        Vector2 targetScrollPos = Vector2.up * (1f - (float)optionIndex / (_nameOptions.Count - 1));
        Vector2 targetHighlightAnchor = nameOption.rectTransform.anchoredPosition;

        float changeTimer = 0;

        // Eases from the start positions to the targets over _changeSelectionTime, shaped by
        // _changeSelectionCurve; LerpUnclamped lets curve values outside 0 to 1 overshoot.
        while (changeTimer < _changeSelectionTime) {
            changeTimer += Time.deltaTime;
            float alpha = _changeSelectionCurve.Evaluate(changeTimer / _changeSelectionTime);

            _scrollRect.normalizedPosition = Vector2.LerpUnclamped(startScrollPos, targetScrollPos, alpha);
            _highlightTween.rectTransform.anchoredPosition = Vector2.LerpUnclamped(startHighlightAnchor, targetHighlightAnchor, alpha);

            yield return null;
        }

        // When the move ends, the highlight is parented under the chosen option, as in
        // ShowSelectionInstant.
        _highlightTween.rectTransform.SetParent(nameOption.transform);
        _changeSelectionRoutine = null;
    }
    void OnPickedName(PlayerInfo playerInfo, string saveName) {
        // If no save has this name, saveData is left as it was and the hat is not changed.
        List<PlayerSave> allNames = PlatformServices.GetPlayerSaves();
        for (int i = 0; i < allNames.Count; i++) {
            if (allNames[i].GetName() == saveName) {
                playerInfo.saveData = allNames[i];
                playerInfo.hat = playerInfo.saveData.lastWornHat;
                break;
            }
        }

        // The slot is refreshed with the player's possibly changed save, then sent on to character
        // picking.
        _ownerSlotWidget.SetInfo(playerInfo);
        _ownerSlotWidget.SetState(WidgetPlayerSlot.SlotState.PickCharacter);
    }
    void OnDisable() {
        // The highlight is hidden while the list is closed; the next ShowSelectionInstant shows it
        // again.
        _highlightTween.gameObject.SetActive(false);
    }
}
