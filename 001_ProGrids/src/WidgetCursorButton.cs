/*
 * A button that cursors or raw devices fill by holding, or fire with a single press. After each
 * fill an input cooldown passes, then every frame it looks for an eligible cursor inside its
 * bounds with Action1 held or pressed, and if none is found, for a device holding the configured
 * control. Press mode fires OnFilled at once. Hold mode counts time while pressed, drops to zero
 * on release, draws a fill bar, and fires once _fillTime is passed, if the optional other button
 * is filled. OnFilled plays a click, invokes the event, restarts the cooldown and the timer, and
 * can disable the component.
 */
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.Events;


public class WidgetCursorButton : EvreNix
{
    /// <summary>
    /// Seconds of continuous holding needed in hold mode.
    /// </summary>
    [SerializeField] private float _fillTime = 2.0f;
    [SerializeField] private RectTransform _fillRect;
    [SerializeField] private UnityEvent _fillEvent = new UnityEvent();
    [SerializeField] private InputControlType _inputControlType;
    /// <summary>
    /// When false, devices owned by any player from PlayerManager are ignored on the direct-control
    /// path.
    /// </summary>
    [SerializeField] private bool _acceptInputFromLoggedInPlayers;
    [SerializeField] private bool _onPress;
    [SerializeField] private bool _fillY;
    /// <summary>
    /// Checked only in hold mode, when the timer has passed _fillTime.
    /// </summary>
    [SerializeField] private WidgetCursorButton _requiredOtherFilledButton;
    /// <summary>
    /// When false, the first fill disables the component; enabling it again resets it through
    /// OnEnable.
    /// </summary>
    [SerializeField] private bool _allowMultiPress = true;

    private PanelCursorTokenBase _cursorTokenPanel;
    private float _fillTimer;
    /// <summary>
    /// Filled by GetBounds through ref every frame.
    /// </summary>
    private Vector3[] _fillCorners = new Vector3[4];
    private Vector2 _initSize = Vector2.zero;
    private PlayerInfo _linkedPlayer;
    /// <summary>
    /// The Time.time of the last fill; it starts at zero, so input is ignored for the first
    /// cooldown after start-up.
    /// </summary>
    private float _lastInputTime;
    private bool _anyDevicePressing;


    PanelCursorTokenBase GetOwnerPanel()
    {
        // The lookup runs again whenever the cached panel is null or destroyed.
        if (!_cursorTokenPanel)
        {
            _cursorTokenPanel = UIManager.GetTopActivePanel<PanelCursorTokenBase>();
        }
        return _cursorTokenPanel;
    }

    public bool IsFilled()
    {
        // Hold mode zeroes the timer as soon as it passes _fillTime, unless the required button is
        // unfilled, so a held button mostly stays filled only while its own gate holds it back.
        return _fillTimer >= _fillTime;
    }

    public void SetLinkedPlayer(PlayerInfo playerInfo)
    {
        _linkedPlayer = playerInfo;
    }

    public bool GetAnyDevicePressing()
    {
        return _anyDevicePressing;
    }

    public WidgetCursorButton GetRequiredOtherFilledButton()
    {
        return _requiredOtherFilledButton;
    }

    void Awake()
    {
        if (_fillRect)
        {
            _initSize = _fillRect.sizeDelta;
        }    
    }

    void OnEnable()
    {
        // Each enabling starts empty, with the bar's fill axis collapsed to zero.
        _fillTimer = 0.0f;
        if (_fillRect)
        {
            if (_fillY)
            {
                _fillRect.sizeDelta = WadeUtils.SetY(_fillRect.sizeDelta, 0);
            }
            else
            {
                _fillRect.sizeDelta = WadeUtils.SetX(_fillRect.sizeDelta, 0);
            }
        }
    }

    void OnFilled()
    {
        GameSounds.PostEvent2D(GameSound.SFX_UI_Click);

        _fillEvent.Invoke();
        _lastInputTime = Time.time;

        _fillTimer = 0.0f;
        if (!_allowMultiPress)
        {
            enabled = false;
        }
    }

    void Update()
    {
        // During the cooldown the whole check is skipped, including the timer reset.
        if (Time.time > _lastInputTime + Tweakables.UI.inputCooldownTime)
        {
            _anyDevicePressing = false;

            // The bounds of this rect in world space are compared with each cursor's world
            // position.
            Vec2Range bounds = WadeUtils.GetBounds(rectTransform, ref _fillCorners);
            List<WidgetCursor> cursors = GetOwnerPanel().GetActiveCursors();
            for (int i=0; i<cursors.Count; ++i)
            {
                // An unlinked button accepts every cursor; a linked one accepts only its player's
                // cursor.
                if (!_linkedPlayer || cursors[i].GetLinkedPlayer() == _linkedPlayer)
                {
                    if (bounds.Contains(cursors[i].rectTransform.position))
                    {
                        if (_onPress)
                        {
                            if (cursors[i].GetLinkedPlayer().inputDevice.Action1.WasPressed)
                            {
                                OnFilled();
                                // Returning ends this frame, and the cooldown set by OnFilled then
                                // blocks further presses.
                                return;
                            }
                        }
                        else
                        {
                            if (cursors[i].GetLinkedPlayer().inputDevice.Action1.IsPressed)
                            {
                                _anyDevicePressing = true;
                                break;
                            }
                        }
                    }
                }
            }

            // Raw devices are checked only when no cursor is holding and a control type is set.
            if (!_anyDevicePressing && _inputControlType != InputControlType.None)
            {
                for (int i=0; i<InputManager.Devices.Count; ++i)
                {
                    InputDevice device = InputManager.Devices[i];

                    bool loggedInPlayerHasDevice = false;
                    // Each device is checked against every player to find out whether someone owns
                    // it.
                    if (!_acceptInputFromLoggedInPlayers)
                    {
                        List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
                        for (int j=0; j<playerInfos.Count; ++j)
                        {
                            if (playerInfos[j].HasInputDevice() && playerInfos[j].inputDevice == device)
                            {
                                loggedInPlayerHasDevice = true;
                                break;
                            }
                        }
                    }

                    if (!loggedInPlayerHasDevice)
                    {
                        InputControl inputControl = device.GetControl(_inputControlType);
                        if (_onPress)
                        {
                            if (inputControl.WasPressed)
                            {
                                OnFilled();
                                return;
                            }
                        }
                        else if (inputControl.IsPressed)
                        {
                            _anyDevicePressing = true;
                            break;
                        }
                    }
                }
            }

            if (!_onPress)
            {
                if (_anyDevicePressing)
                {
                    _fillTimer += Time.deltaTime;

                    // Strict comparison: with _fillTime 2, the button fires on the first frame the
                    // timer goes past 2. While the required button is unfilled, the timer keeps
                    // growing and fires on the first frame that button becomes filled.
                    if (_fillTimer > _fillTime)
                    {
                        if (!_requiredOtherFilledButton || _requiredOtherFilledButton.IsFilled())
                        {
                            OnFilled();
                        }
                    }
                }
                else
                {
                    // Letting go drops the timer straight to zero instead of draining it.
                    _fillTimer = 0.0f;
                }

                if (_fillRect)
                {
                    // Halfway through a 2 s fill the timer is 1, giving alpha 0.5, so the right or
                    // top offset becomes half the starting size on that axis.
                    float alpha = Mathf.Clamp01(_fillTimer / _fillTime);
                    if (_fillY)
                    {
                        _fillRect.offsetMax = WadeUtils.SetY(_fillRect.offsetMax, alpha * _initSize.y);
                    }
                    else
                    {
                        _fillRect.offsetMax = WadeUtils.SetX(_fillRect.offsetMax, alpha * _initSize.x);
                    }
                }
            }
        }
    }
}
