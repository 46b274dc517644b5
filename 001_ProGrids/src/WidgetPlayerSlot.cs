/*
 * One player slot on the player select panel, run as a small state machine over five pages: add
 * player, add bot, pick name, enter a new name and pick character. SetState hides every page,
 * shows the one mapped to the new state in _slotPages, plays a click and may start a size tween on
 * the slot's RectTransform. Each frame, Update reads the linked player's input device to step back
 * through the states or cycle skins. It also passes the slot's movement to the character picker.
 * Awake must run before SetState or HideAllPages, because it fills the page map.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class WidgetPlayerSlot : EvreNix
{
    //Instance vars
    private PanelPlayerSelect _playerSelectPanel;

    /// <summary>
    /// The current page; it also decides what the decline button does in Update.
    /// </summary>
    private SlotState _slotState = SlotState.AddPlayer;
    private PlayerInfo _playerInfo = null;
    /// <summary>
    /// Remembers which add page was shown last, so OnReset returns to it.
    /// </summary>
    private bool _isBot = false;

    //Inspector
    [SerializeField]
    private GameObject _addPlayerPage;

    [SerializeField]
    private GameObject _addBotPage;

    private WidgetPlayerSelectPickName _pickNameWidget;
    private WidgetPlayerSelectNameEntry _nameEntryWidget;
    private WidgetPlayerSelectPickCharacter _pickCharacterWidget;

    /// <summary>
    /// Handle to the single size tween allowed at a time; PlayOpen and PlayBounce stop it before
    /// starting another.
    /// </summary>
    private Coroutine _tweenRoutine;
    private bool _randomCharacter;

    private Dictionary<SlotState, GameObject> _slotPages = new Dictionary<SlotState, GameObject>();
    /// <summary>
    /// Size captured in Awake; both tweens animate relative to it.
    /// </summary>
    private Vector2 _initSizeDelta = Vector2.zero;

    [SerializeField]
    private float _tweenTime = 0.3f;
    [SerializeField]
    private float _bounceScaleMod = 1.2f;
    [SerializeField, FormerlySerializedAs("_tweenCurve")]
    private AnimationCurve _bounceCurve = new AnimationCurve();
    [SerializeField]
    private AnimationCurve _openCurve = new AnimationCurve();

    /// <summary>
    /// Last world position seen in Update, used to turn slot movement into a delta.
    /// </summary>
    private Vector2 _prevPos = Vector2.zero;

    #region Unity Funcs

    /// <summary>
    /// The panel is looked up once and cached; the lookup repeats if the cached object is null or
    /// destroyed.
    /// </summary>
    private PanelPlayerSelect GetPlayerSelectPanel()
    {
        if (!_playerSelectPanel)
        {
            _playerSelectPanel = UIManager.GetPanel<PanelPlayerSelect>();
        }

        return _playerSelectPanel;
    }

    public SlotState GetSlotState()
    {
        return _slotState;
    }

    public bool IsInSlotState(SlotState slotState)
    {
        return _slotState == slotState;
    }

    public PlayerInfo GetPlayerInfo()
    {
        return _playerInfo;
    }

    private void Awake()
    {
        _initSizeDelta = rectTransform.sizeDelta;

        // Passing true also finds inactive children, which the pages may be.
        _pickNameWidget = GetComponentInChildren<WidgetPlayerSelectPickName>(true);
        _pickNameWidget.SetOwnerSlot(this);
        _nameEntryWidget = GetComponentInChildren<WidgetPlayerSelectNameEntry>(true);
        _nameEntryWidget.SetOwnerSlot(this);
        _pickCharacterWidget = GetComponentInChildren<WidgetPlayerSelectPickCharacter>(true);
        _pickCharacterWidget.SetOwnerSlot(this);

        // Dictionary.Add throws on a repeated key, so each state is mapped exactly once.
        _slotPages.Add(SlotState.AddPlayer, _addPlayerPage);
        _slotPages.Add(SlotState.AddBot, _addBotPage);
        _slotPages.Add(SlotState.PickName, _pickNameWidget.gameObject);
        _slotPages.Add(SlotState.NewName, _nameEntryWidget.gameObject);
        _slotPages.Add(SlotState.PickCharacter, _pickCharacterWidget.gameObject);
    }

    private void OnEnable()
    {
        UIManager.RefreshPlatformIcons(this, null);

        // No page is visible until something calls SetState.
        HideAllPages();
    }

    public void SetInfo(PlayerInfo playerInfo)
    {
        // Choosing specific player info clears any earlier random-character choice.
        _randomCharacter = false;

        _playerInfo = playerInfo;

        _pickCharacterWidget.SetInfo(_playerInfo);
    }

    public void SetRandom()
    {
        _randomCharacter = true;
        _pickCharacterWidget.SetRandom();
    }

    private void Update()
    {
        // Input is read only when a player is linked and has an input device.
        if (_playerInfo && _playerInfo.HasInputDevice())
        {
            //Decline
            if (_playerInfo.inputDevice.Action2.WasPressed)
            {
                switch (_slotState)
                {
                    // Declining while picking a character only acts when this player's cursor is
                    // holding a token. A token linked to another player is released first, then
                    // the whole slot is removed from the panel.
                    case SlotState.PickCharacter:
                        WidgetCursor cursor = GetPlayerSelectPanel().GetLinkedCursor(_playerInfo);
                        if (cursor.GetGrabbedToken())
                        {
                            if (cursor.GetGrabbedToken().GetLinkedPlayer() != _playerInfo)
                            {
                                cursor.OnRelease();
                            }

                            GameSounds.PostEvent2D(GameSound.SFX_UI_Deny);
                            UIManager.GetPanel<PanelPlayerSelect>().RemoveSlot(this);
                        }
                        break;
                    // Steps back one page; SetState then plays its own click after the deny sound.
                    case SlotState.PickName:
                        GameSounds.PostEvent2D(GameSound.SFX_UI_Deny);
                        SetState(SlotState.PickCharacter);
                        break;
                    case SlotState.NewName:
                        GameSounds.PostEvent2D(GameSound.SFX_UI_Click);
                        SetState(SlotState.PickName);
                        break;
                }
            }

            if (_playerInfo.inputDevice.Action4.WasPressed)
            {
                switch (_slotState)
                {
                    case SlotState.PickCharacter:
                        _pickCharacterWidget.TryCycleSkin();
                        break;
                    default: break;
                }
            }
        }

        //Cursor movement changes state's info
        Vector2 delta = (Vector2)transform.position - _prevPos;
        // _prevPos is updated in every state, so movement made while another page is shown is
        // never passed to the character picker later.
        if (delta.magnitude > Mathf.Epsilon)
        {
            if (_slotState == SlotState.PickCharacter)
            {
                _pickCharacterWidget.OnMove(delta);
            }

            _prevPos = transform.position;
        }
    }

    public bool IsFinishedSelecting()
    {
        bool readyState = _slotState == SlotState.PickCharacter;
        // Requires _playerInfo to be set; a random pick counts as having a character.
        bool hasCharacter = _playerInfo.skinData || _randomCharacter;
        return readyState && hasCharacter;
    }

    public void SetState(SlotState setState)
    {
        HideAllPages();

        _slotState = setState;
        // The indexer throws if the state has no page in the map.
        _slotPages[setState].SetActive(true);
        GameSounds.PostEvent2D(GameSound.SFX_UI_Click);

        switch (setState)
        {
            case SlotState.AddPlayer:
                _isBot = false;
                break;
            case SlotState.AddBot:
                _isBot = true;
                break;
            case SlotState.PickName:
                // Entering name picking also calls SetInfo again, which resets the
                // random-character flag and refreshes the character widget.
                PlayOpen();
                SetInfo(_playerInfo);
                break;
            case SlotState.NewName:
                PlayBounce();
                break;
            case SlotState.PickCharacter:
                PlayBounce();
                break;
            default:
                break;
        }
    }

    public void OnReset()
    {
        // Goes back to whichever add page was shown last.
        SetState(_isBot ? SlotState.AddBot : SlotState.AddPlayer);
    }

    private void HideAllPages()
    {
        foreach (KeyValuePair<SlotState, GameObject> item in _slotPages)
        {
            item.Value.SetActive(false);
        }
    }

    #endregion

    #region Tweens

    public void PlayOpen()
    {
        // Stopping the old tween leaves the size wherever it was; the new routine sets the size
        // from its own start on its first frame.
        if (_tweenRoutine != null)
        {
            StopCoroutine(_tweenRoutine);
        }
        _tweenRoutine = StartCoroutine(OpenRoutine());
    }

    public void PlayBounce()
    {
        if (_tweenRoutine != null)
        {
            StopCoroutine(_tweenRoutine);
        }
        _tweenRoutine = StartCoroutine(BounceRoutine());
    }

    private IEnumerator BounceRoutine()
    {
        // LerpUnclamped lets curve values outside 0..1 overshoot. For example, a rest size of
        // 200x100 with a mod of 1.2 gives a peak of 240x120, and a curve value of 0.5 gives
        // 220x110.
        Vector2 maxSizeDelta = _initSizeDelta * _bounceScaleMod;

        float bounceTimer = 0;
        while (bounceTimer < _tweenTime)
        {
            bounceTimer += Time.deltaTime;
            // alpha can pass 1 on the last frame, and the size left afterwards is the curve's
            // value at that alpha.
            float alpha = bounceTimer / _tweenTime;
            rectTransform.sizeDelta = Vector2.LerpUnclamped(_initSizeDelta, maxSizeDelta, _bounceCurve.Evaluate(alpha));
            yield return null;
        }
        _tweenRoutine = null;
    }

    private IEnumerator OpenRoutine()
    {
        // The open tween grows from the SetY(0) form of the rest size back to the rest size,
        // shaped by _openCurve.
        Vector2 startSizeDelta = _initSizeDelta.SetY(0);

        float openTimer = 0;
        while (openTimer < _tweenTime)
        {
            openTimer += Time.deltaTime;
            float alpha = openTimer / _tweenTime;
            rectTransform.sizeDelta = Vector2.LerpUnclamped(startSizeDelta, _initSizeDelta, _openCurve.Evaluate(alpha));
            yield return null;
        }
        _tweenRoutine = null;
    }

    #endregion

    public enum SlotState
    {
        AddPlayer,
        AddBot,
        PickName,
        NewName,
        PickCharacter
    }
}
