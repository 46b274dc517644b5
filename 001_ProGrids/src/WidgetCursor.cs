/*
 * Drives a player's pointer inside a panel. Each frame the linked player's left stick moves it,
 * kept inside the panel's half-extents, and Action1 switches between grabbing the nearest active
 * token in range and releasing the held one. While empty-handed, Action2 grabs the first active
 * token linked to the same player, at any distance. Grabbing a token held by another cursor makes
 * that cursor release it first. Every grab or release stops the running pivot tween before
 * starting a new one, so only one tween moves the image and label pivots at a time.
 */
using System.Collections;
using System.Collections.Generic;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public abstract class WidgetCursor : EvreNix
{
    /// <summary>
    /// ChangePivotRoutine swaps to _grabSprite while holding and back to _pointSprite otherwise.
    /// </summary>
    [SerializeField] private Sprite _pointSprite;
    [SerializeField] private Sprite _grabSprite;

    /// <summary>
    /// MoveCursor stores the position before each move and restores an axis from it when that axis
    /// leaves the panel.
    /// </summary>
    protected Vector2 _prevPosition = Vector2.zero;
    protected Vector2 _prevInput = Vector2.zero;
    /// <summary>
    /// Units per second at full stick deflection; a stick of (1,0) at 60 fps moves about 16.7 units
    /// per frame.
    /// </summary>
    [SerializeField] protected float _maxSpeed = 1000.0f;

    private PlayerInfo _linkedPlayer;
    private WidgetToken _grabbedToken;
    private Image _image;
    private TextMeshProUGUI _playerText;
    protected Vector2 _inputVec = Vector2.zero;

    /// <summary>
    /// Point pivots are fixed here, while Awake copies the grab pivots from the prefab, so the
    /// prefab's own pivots are the grab pose.
    /// </summary>
    private Vector2 _pointPivot = new Vector2(0.2f, 0.5f);
    private Vector2 _grabPivot = Vector2.zero;
    private Vector2 _pointTextPivot = new Vector2(0.24f, 0.4f);
    private Vector2 _grabTextPivot = Vector2.zero;
    private Coroutine _tweenPivotRoutine;
    private float _tweenPivotTime = 0.06f;
    /// <summary>
    /// Measured in the owner panel's local space, the same space OnGrab compares distances in.
    /// </summary>
    [SerializeField] private float _maxGrabDistance = 100.0f;

    /// <summary>
    /// Subtracted component-wise from the team colour to get a darker outline with the same alpha;
    /// (1, 0.5, 0.3, 1) gives (0.8, 0.3, 0.1, 1).
    /// </summary>
    private Color _outlineColorOffset = new Color(0.2f, 0.2f, 0.2f, 0.0f);


    protected abstract PanelCursorTokenBase GetOwnerPanel();

    public PlayerInfo GetLinkedPlayer()
    {
        return _linkedPlayer;
    }
    public WidgetToken GetGrabbedToken()
    {
        return _grabbedToken;
    }

    void Awake()
    {
        // Needs an Image and a TextMeshProUGUI in the children; their starting pivots become the
        // grab pose before the first tween moves them to the point pose.
        _image = GetComponentInChildren<Image>();
        _grabPivot = _image.rectTransform.pivot;
        _playerText = GetComponentInChildren<TextMeshProUGUI>();
        _grabTextPivot = _playerText.rectTransform.pivot;
        _tweenPivotRoutine = StartCoroutine(ChangePivotRoutine(false));
    }

    void OnEnable()
    {
        GetOwnerPanel().RegisterCursor(this);
    }

    void Update()
    {
        // The cursor stays idle until SetPlayer links a player.
        if (_linkedPlayer)
        {
            InputDevice input = _linkedPlayer.inputDevice;
            if (input)
            {
                // When Action1 and Action2 are both pressed in one frame, only Action1 counts.
                if (input.Action1.WasPressed)
                {
                    if (GetGrabbedToken())
                    {
                        OnRelease();
                    }
                    else
                    {
                        OnGrab();
                    }
                }
                else if (!GetGrabbedToken())
                {
                    if (input.Action2.WasPressed)
                    {
                        // Takes the first token in the panel's list that belongs to this player,
                        // with no distance limit.
                        List<WidgetToken> tokens = GetOwnerPanel().GetActiveTokens();
                        for (int i=0; i<tokens.Count; ++i)
                        {
                            if (tokens[i].GetLinkedPlayer() == _linkedPlayer)
                            {
                                ForceGrabToken(tokens[i]);
                                break;
                            }
                        }
                    }
                }

                // Movement runs after button handling, whether or not a token is held.
                MoveCursor(input);
            }
        }
    }

    void OnGrab()
    {
        WidgetToken closestToken = null;
        float closestDist = float.PositiveInfinity;
        // The cursor and the tokens are converted into the owner panel's local space, so distances
        // use panel units.
        Vector2 cursorLocalPoint = GetOwnerPanel().rectTransform.InverseTransformPoint(transform.position);

        List<WidgetToken> tokens = GetOwnerPanel().GetActiveTokens();
        for (int i=0; i<tokens.Count; ++i)
        {
            Vector2 tokenLocalPoint = GetOwnerPanel().rectTransform.InverseTransformPoint(tokens[i].transform.position);
            float tokenDist = (tokenLocalPoint - cursorLocalPoint).magnitude;
            // Both comparisons are strict, so a token exactly at _maxGrabDistance is skipped and a
            // tie keeps the earlier token.
            if (tokenDist < _maxGrabDistance && tokenDist < closestDist)
            {
                closestToken = tokens[i];
                closestDist = tokenDist;
            }
        }

        if (closestToken)
        {
            // Taking over a held token: the other cursor releases it first.
            if (closestToken.GetGrabbingCursor())
            {
                closestToken.GetGrabbingCursor().OnRelease();
            }

            _grabbedToken = closestToken;
            _grabbedToken.OnGrabbed(this);
            GameSounds.PostEvent2D(GameSound.SFX_UI_Click);

            if (_tweenPivotRoutine != null)
            {
                StopCoroutine(_tweenPivotRoutine);
            }
            _tweenPivotRoutine = StartCoroutine(ChangePivotRoutine(true));
        }
    }

    /// <summary>
    /// Same grab sequence as OnGrab, without the distance search or the click sound.
    /// </summary>
    public void ForceGrabToken(WidgetToken token)
    {
        if (token.GetGrabbingCursor())
        {
            token.GetGrabbingCursor().OnRelease();
        }

        _grabbedToken = token;
        _grabbedToken.OnGrabbed(this);

        if (_tweenPivotRoutine != null)
        {
            StopCoroutine(_tweenPivotRoutine);
        }
        _tweenPivotRoutine = StartCoroutine(ChangePivotRoutine(true));
    }

    /// <summary>
    /// The sound and OnDropped happen only when a token is held, but the tween back to the point
    /// pose always restarts.
    /// </summary>
    public virtual void OnRelease()
    {
        if (_grabbedToken)
        {
            GameSounds.PostEvent2D(GameSound.SFX_UI_Click);

            _grabbedToken.OnDropped();
            _grabbedToken = null;
        }

        if (_tweenPivotRoutine != null)
        {
            StopCoroutine(_tweenPivotRoutine);
        }
        _tweenPivotRoutine = StartCoroutine(ChangePivotRoutine(false));
    }

    protected virtual void MoveCursor(InputDevice input)
    {
        Vector2 inputVec = input.LeftStick.Vector;

        _prevPosition = rectTransform.anchoredPosition;
        // Adds the stick vector scaled by _maxSpeed and the frame time to the anchored position.
        rectTransform.anchoredPosition += inputVec * _maxSpeed * Time.deltaTime;

        Rect panelRect = GetOwnerPanel().rectTransform.rect;
        // Each axis is checked alone. With a panel 800 wide, a move from x 395 to 405 exceeds 400,
        // so x goes back to 395 while the y move stays.
        if (Mathf.Abs(rectTransform.anchoredPosition.x) > panelRect.width * 0.5f)
        {
            rectTransform.anchoredPosition = WadeUtils.SetX(rectTransform.anchoredPosition, _prevPosition.x);
        }
        if (Mathf.Abs(rectTransform.anchoredPosition.y) > panelRect.height * 0.5f)
        {
            rectTransform.anchoredPosition = WadeUtils.SetY(rectTransform.anchoredPosition, _prevPosition.y);
        }
    }

    public void SetPlayer(PlayerInfo inPlayerInfo)
    {
        _linkedPlayer = inPlayerInfo;
        _playerText.text = inPlayerInfo.GetShortName();
    }

    public void SetTeamColor(TeamID inTeamID)
    {
        _playerText.color = Tweakables.Common.GetTeamColor(inTeamID);
        _playerText.outlineColor = _playerText.color - _outlineColorOffset;
    }

    private IEnumerator ChangePivotRoutine(bool toGrab)
    {
        // The sprite changes at once, and only the pivots are tweened.
        _image.sprite = toGrab ? _grabSprite : _pointSprite;

        // The tween starts from the current pivots, so an interrupted tween carries on from where
        // it stopped.
        Vector2 startPivot = _image.rectTransform.pivot;
        Vector2 endPivot = toGrab ? _grabPivot : _pointPivot;

        Vector2 startTextPivot = _playerText.rectTransform.pivot;
        Vector2 endTextPivot = toGrab ? _grabTextPivot : _pointTextPivot;

        float tweenTimer = 0.0f;

        while (tweenTimer < _tweenPivotTime)
        {
            tweenTimer += Time.deltaTime;
            // At 60 fps the 0.06 s tween takes four frames, and the last alpha of about 1.11 is
            // clamped by Vector2.Lerp to the end pivot.
            float alpha = tweenTimer / _tweenPivotTime;

            _image.rectTransform.pivot = Vector2.Lerp(startPivot, endPivot, alpha);
            _playerText.rectTransform.pivot = Vector2.Lerp(startTextPivot, endTextPivot, alpha);
            yield return null;
        }
        // Clearing the handle lets later callers skip StopCoroutine for a finished routine.
        _tweenPivotRoutine = null;
    }
}
