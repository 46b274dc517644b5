/*
 * Shows an interaction prompt by growing its root up from below, with two fill images for
 * progress, a scale pulse on completion, and instruction text. Show and Hide each replace any
 * running show routine, a finished hide deactivates the object, and _beingShown keeps repeated
 * calls from restarting the animation.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System.Collections;

public class WidgetInteract : EvreNix
{
    [SerializeField]
    private Transform _widgetRoot;
    [SerializeField]
    private float _showTime = 0.3f;
    [SerializeField]
    private float _showHeightOffset = 0.2f;
    [SerializeField]
    private AnimationCurve _showTweenCurve = new AnimationCurve();
    [SerializeField]
    private float _relativeShowScale = 1;
    /// <summary>
    /// Base scale read from the root's x scale in Awake; the show and pulse animations multiply by
    /// it.
    /// </summary>
    private float _initScale = 1;

    private bool _beingShown;
    private Coroutine _showRoutine;
    private WidgetFollowTarget _follower;

    [SerializeField]
    private Image _fillImage;
    [SerializeField]
    private Image _fillImage2;

    [SerializeField]
    private TextMeshProUGUI _instructionText;

    [SerializeField]
    private float _finishPulseTime = 0.3f;
    [SerializeField]
    private AnimationCurve _pulseTweenCurve = new AnimationCurve();
    private Coroutine _finishPulseRoutine;

    private void Awake()
    {
        _follower = GetComponent<WidgetFollowTarget>();
        _initScale = _widgetRoot.localScale.x;
    }

    private void OnEnable()
    {
        UIManager.RefreshPlatformIcons(this, null);
    }

    public void UpdateFill(float inAlpha)
    {
        // Both images always receive the same fill amount.
        _fillImage.fillAmount = inAlpha;
        _fillImage2.fillAmount = inAlpha;
    }

    public void PlayFinishPulse()
    {
        // A new pulse restarts from the beginning instead of running alongside the old one.
        if (_finishPulseRoutine != null)
        {
            StopCoroutine(_finishPulseRoutine);
        }
        _finishPulseRoutine = StartCoroutine(FinishPulseRoutine());
    }

    public void SetFollowTarget(Transform inFollowTarget)
    {
        _follower.SetTarget(inFollowTarget);
    }

    public void SetPlayer(Player inPlayer)
    {
        UIManager.RefreshPlatformIcons(this, inPlayer.GetInfo().inputDevice);
    }

    public void SetText(string inText)
    {
        _instructionText.text = inText;
    }

    [ContextMenu("Show")]
    public void Show()
    {
        if (!_beingShown)
        {
            // Activated before the routine starts, since Unity cannot start a coroutine on an
            // inactive object.
            gameObject.SetActive(true);

            if (_showRoutine != null)
            {
                StopCoroutine(_showRoutine);
            }
            _showRoutine = StartCoroutine(ShowRoutine(true));
            _beingShown = true;
        }
    }

    [ContextMenu("Hide")]
    public void Hide()
    {
        // When the object is already inactive nothing is started and _beingShown stays true.
        if (_beingShown && gameObject.activeInHierarchy)
        {
            if (_showRoutine != null)
            {
                StopCoroutine(_showRoutine);
            }
            _showRoutine = StartCoroutine(ShowRoutine(false));
            _beingShown = false;
        }
    }

    /// <summary>
    /// Moves the root from _showHeightOffset below its rest position up to zero and scales it from
    /// zero to _relativeShowScale times the base scale; hiding runs the same path with reversed
    /// alpha, so with _showTime 0.3 a hide 0.1 s in evaluates the curve at about 0.67.
    /// </summary>
    IEnumerator ShowRoutine(bool setShown)
    {
        float showTimer = 0;
        while (showTimer < _showTime)
        {
            showTimer += Time.deltaTime;

            float alpha = showTimer / _showTime;
            if (!setShown)
            {
                alpha = 1 - alpha;
            }
            alpha = _showTweenCurve.Evaluate(alpha);
            float yHeight = Mathf.LerpUnclamped(-_showHeightOffset, 0, alpha);
            _widgetRoot.localPosition = Vector3.zero.SetY(yHeight);
            _widgetRoot.localScale = Vector3.one * _initScale * Mathf.LerpUnclamped(0, _relativeShowScale, alpha);
            yield return null;
        }
        if (!setShown)
        {
            gameObject.SetActive(false);
        }
        _showRoutine = null;
    }

    IEnumerator FinishPulseRoutine()
    {
        float finishPulseTimer = 0;
        while (finishPulseTimer < _finishPulseTime)
        {
            finishPulseTimer += Time.deltaTime;

            float alpha = finishPulseTimer / _finishPulseTime;
            // The pulse curve value multiplies the base scale directly, without
            // _relativeShowScale, so the root ends at base size times the curve's last value.
            _widgetRoot.localScale = Vector3.one * _initScale * _pulseTweenCurve.Evaluate(alpha);
            yield return null;
        }
        _finishPulseRoutine = null;
    }
}
