/*
 * Slides a text label into its resting position, holds it there, slides it back up and then
 * deactivates the panel. Awake records the resting position, and OnEnable parks the label one
 * label-height above it. ToastLabel sets the text and restarts the routine. Both tweens share the
 * panel as their DOTween id, so DOTween.Kill(this) cancels whichever one is running.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using TMPro;

public class PanelModeLabel : PanelBase
{
    [SerializeField] private TextMeshProUGUI _modeLabel;
    [SerializeField] private float _tweenTime  = 0.5f;
    [SerializeField] private float _holdTime  = 3.0f;

    private RectTransform _modeRect;
    private Coroutine _toastRoutine;
    private Vector2 _initLabelPos = Vector2.zero;

    private void Awake()
    {
        _modeRect = _modeLabel.rectTransform;
        // The resting position is captured once, and both the parked start position and the exit
        // tween target are offsets from it.
        _initLabelPos = _modeRect.anchoredPosition;
    }

    private void OnEnable()
    {
        // The label starts one label-height above rest: a 40-unit-tall label resting at (0,-20)
        // starts at (0,20).
        _modeRect.anchoredPosition = _initLabelPos + _modeRect.rect.height * Vector2.up;
    }

    public Coroutine ToastLabel(string text)
    {
        // A toast that is still running has its tweens and coroutine stopped, so its pending
        // SetActive(false) cannot cut the new toast short.
        if (_toastRoutine != null)
        {
            DOTween.Kill(this);
            StopCoroutine(_toastRoutine);
        }

        _modeLabel.text = text;

        _toastRoutine = StartCoroutine(ToastLabelRoutine());
        return _toastRoutine;
    }
    private IEnumerator ToastLabelRoutine()
    {
        DOTween.Kill(this);
        DOTween.To(() => _modeRect.anchoredPosition, (x) => _modeRect.anchoredPosition = x, _initLabelPos, _tweenTime)
            .SetEase(Ease.OutSine)
            .SetId(this);

        // With the defaults, the exit begins 0.5 + 3.0 = 3.5 s after the entrance starts.
        yield return new WaitForSeconds(_tweenTime + _holdTime);

        DOTween.To(() => _modeRect.anchoredPosition, (x) => _modeRect.anchoredPosition = x, _initLabelPos + _modeRect.rect.height * Vector2.up, _tweenTime)
            .SetEase(Ease.InSine)
            .SetId(this);

        yield return new WaitForSeconds(_tweenTime);

        gameObject.SetActive(false);

        // Clearing the handle lets the next ToastLabel skip the kill-and-stop step.
        _toastRoutine = null;
    }
}
