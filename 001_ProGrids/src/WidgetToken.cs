/*
 * Base for a draggable UI token linked to a player. On grab, the token is reparented under the
 * cursor and glides to a fixed offset. On drop, it is reparented under the owner panel's token
 * root and plays a short scale smack. Subclasses supply the owner panel, which the token registers
 * with on each enable. Team colors tint the center, rim, shadow and text outline by subtracting
 * fixed offsets, and TeamID.None restores the colors captured in Awake.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class WidgetToken : EvreNix
{
    /// <summary>
    /// Invoked on every grab and drop after reparenting; the empty default lets it be called
    /// without a null check.
    /// </summary>
    public System.Action GrabChangeCallback = () => { };

    /// <summary>
    /// Glide duration is distance times _moveCursorTimeMod; this minimum applies only when the
    /// distance is near zero.
    /// </summary>
    private float _moveCursorMinTime = 0.06f;
    private float _moveCursorTimeMod = 0.00025f;
    /// <summary>
    /// Local position under the grabbing cursor that MoveRoutine glides to.
    /// </summary>
    private Vector2 _grabOffset = new Vector2(-5, -38);

    private Color _initRimColor = Color.black;
    private Color _initCenterColor = Color.black;
    private Color _initOutlineColor = Color.black;
    private Color _initShadowColor = Color.black;
    /// <summary>
    /// The offsets have alpha 0, so subtracting them darkens the color but leaves its opacity
    /// unchanged.
    /// </summary>
    private Color _rimColorOffset = new Color(0.25f, 0.25f, 0.25f, 0);
    private Color _outlineColorOffset = new Color(0.2f, 0.2f, 0.2f, 0);
    private Color _shadowColorOffset = new Color(0.24f, 0.24f, 0.24f, 0);

    /// <summary>
    /// Time for the dropping smack effect to play
    /// </summary>
    private float _dropSmackTime = 0.15f;
    /// <summary>
    /// How big the smack effect grows as it plays
    /// </summary>
    private float _dropSmackScale = 1.2f;
    /// <summary>
    /// Curve the smack effect follows as it plays out
    /// </summary>
    [SerializeField] private AnimationCurve _dropSmackCurve = new AnimationCurve();

    private WidgetCursor _grabbingCursor;
    protected PlayerInfo _linkedPlayer;

    private Coroutine _moveRoutine;
    private TextMeshProUGUI _playerText;
    private Image _rimImage;
    private Shadow _rimShadow;
    private Image _centerImage;
    private Coroutine _dropSmackRoutine;


    #region Abstracts

    protected abstract PanelCursorTokenBase GetOwnerPanel();

    #endregion // Abstracts


    #region Getters/Setters

    public WidgetCursor GetGrabbingCursor()
    {
        return _grabbingCursor;
    }

    public PlayerInfo GetLinkedPlayer()
    {
        return _linkedPlayer;
    }

    public Vector2 GrabOffset()
    {
        return _grabOffset;
    }

    protected TextMeshProUGUI GetPlayerText()
    {
        return _playerText;
    }

    #endregion // Getters/Setters


    #region MonoBehaviour

    /// <summary>
    /// Needs a TextMeshProUGUI child, an Image and a Shadow here, and a child named CenterImage.
    /// The colors captured here are what TeamID.None restores.
    /// </summary>
    protected virtual void Awake()
    {
        _playerText = GetComponentInChildren<TextMeshProUGUI>();
        _initOutlineColor = _playerText.outlineColor;

        _rimImage = GetComponent<Image>();
        _rimShadow = GetComponent<Shadow>();
        _initRimColor = _rimImage.color;
        _initShadowColor = _rimShadow.effectColor;
        _centerImage = transform.Find("CenterImage").GetComponent<Image>();
        _initCenterColor = _centerImage.color;
    }

    private void OnEnable()
    {
        GetOwnerPanel().RegisterToken(this);
    }

    #endregion // MonoBehaviour


    /// <summary>
    /// Called when this token is grabbed by a cursor
    /// </summary>
    public virtual void OnGrabbed(WidgetCursor inGrabber)
    {
        _grabbingCursor = inGrabber;
        // Keeping the world position makes the local position the offset from the cursor, which
        // MoveRoutine glides from. First sibling draws it beneath the cursor's other children.
        transform.SetParent(inGrabber.transform, true);
        transform.SetAsFirstSibling();

        if (_dropSmackRoutine != null)
        {
            // Resets the scale when a smack is interrupted, so the token is not left enlarged.
            transform.localScale = Vector3.one;
            StopCoroutine(_dropSmackRoutine);
            _dropSmackRoutine = null;
        }

        GrabChangeCallback();

        if (_moveRoutine != null)
        {
            StopCoroutine(_moveRoutine);
        }
        _moveRoutine = StartCoroutine(MoveRoutine());
    }

    /// <summary>
    /// Called when this token is dropped by a cursor
    /// </summary>
    public virtual void OnDropped()
    {
        _grabbingCursor = null;
        // Keeps its world position, so it stays where it was dropped under the token root.
        transform.SetParent(GetOwnerPanel().GetTokenRoot(), true);

        if (_moveRoutine != null)
        {
            StopCoroutine(_moveRoutine);
            _moveRoutine = null;
        }

        GrabChangeCallback();

        if (_dropSmackRoutine != null)
        {
            StopCoroutine(_dropSmackRoutine);
        }
        _dropSmackRoutine = StartCoroutine(DropSmackRoutine());
    }

    /// <summary>
    /// Update this token's linked player.
    /// </summary>
    public virtual void SetPlayer(PlayerInfo inPlayerInfo)
    {
        _linkedPlayer = inPlayerInfo;
        // The player info must be non-null, since its short name is read at once.
        GetPlayerText().text = inPlayerInfo.GetShortName();
    }

    public void SetTeamColor(TeamID inTeamID)
    {
        if (inTeamID == TeamID.None)
        {
            _centerImage.color = _initCenterColor;
            _rimImage.color = _initRimColor;
            _rimShadow.effectColor = _initShadowColor;
            _playerText.outlineColor = _initOutlineColor;
            return;
        }

        _centerImage.color = Tweakables.Common.GetTeamColor(inTeamID);
        // The shadow derives from the rim, not the center. Center (0.8,0.4,0.2) gives rim
        // (0.55,0.15,-0.05), shadow (0.31,-0.09,-0.29) and outline (0.6,0.2,0).
        _rimImage.color = _centerImage.color - _rimColorOffset;

        _rimShadow.effectColor = _rimImage.color - _shadowColorOffset;
        _playerText.outlineColor = _centerImage.color - _outlineColorOffset;
    }

    IEnumerator MoveRoutine()
    {
        Vector2 startLocalPos = transform.localPosition;

        // A token 200 units away glides for 200 × 0.00025 = 0.05 s; only a near-zero distance
        // falls back to 0.06 s.
        float moveTime = startLocalPos.magnitude * _moveCursorTimeMod;
        if (moveTime < Mathf.Epsilon)
        {
            moveTime = _moveCursorMinTime;
        }

        float moveTimer = 0;
        while (moveTimer < moveTime)
        {
            moveTimer += Time.deltaTime;
            // Lerp clamps t at 1, so the last frame lands exactly on the grab offset.
            transform.localPosition = Vector2.Lerp(startLocalPos, _grabOffset, moveTimer / moveTime);
            yield return null;
        }

        _moveRoutine = null;
    }

    IEnumerator DropSmackRoutine()
    {
        float dropTimer = 0;
        while (dropTimer < _dropSmackTime)
        {
            dropTimer += Time.deltaTime;
            float curveAlpha = _dropSmackCurve.Evaluate(dropTimer / _dropSmackTime);
            // The curve value maps scale between 1 and 1.2, so 0.5 gives 1.1. The curve's final
            // value is the scale left behind, and a curve ending at 0 returns it to one.
            transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * _dropSmackScale, curveAlpha);
            yield return null;
        }

        _dropSmackRoutine = null;
    }
}
