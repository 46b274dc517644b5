/*
 * Adds text handling to WidgetFollowTarget. It gathers every TextMeshProUGUI below it, inactive
 * ones included, and sets text, color or font size on all of them together. The
 * CameraDistanceScale is kept off until a show animation has finished, and is turned off again as
 * soon as hiding begins.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class WidgetTextFollowTarget : WidgetFollowTarget
{
    CameraDistanceScale _distanceScale;
    TextMeshProUGUI[] _texts;

    public TextMeshProUGUI[] GetTexts()
    {
        return _texts;
    }

    protected void Awake()
    {
        _distanceScale = GetComponent<CameraDistanceScale>();
        // Starts disabled, so no distance scaling happens before the first show completes.
        _distanceScale.enabled = false;
        _texts = GetComponentsInChildren<TextMeshProUGUI>(true);
    }

    protected override IEnumerator ShowRoutine(bool show, Vector3? startScaleOverride)
    {
        // Disabled before the base animation when hiding, and enabled only after it when showing,
        // so distance scaling is off while the animation runs.
        if (!show)
        {
            _distanceScale.enabled = false;
        }
        yield return StartCoroutine(base.ShowRoutine(show, startScaleOverride));
        if (show)
        {
            _distanceScale.enabled = true;
        }
    }

    public void SetTargetAndText(Transform target, string text)
    {
        SetTarget(target);
        SetText(text);
    }

    public void SetTargetAndTextWithColor(Transform target, string text, Color color)
    {
        SetTarget(target);
        SetTextWithColor(text, color);
    }

    public void SetSize(float size, bool relative = false)
    {
        for (int i = 0; i < _texts.Length; i++)
        {
            if (relative)
            {
                // Relative sizing multiplies the current size, and repeated calls compound: 36
                // with size 0.5 gives 18, and a second call gives 9.
                _texts[i].fontSize *= size;
            }
            else
            {
                _texts[i].fontSize = size;
            }
        }
    }

    public void SetText(string text)
    {
        for (int i = 0; i < _texts.Length; i++)
        {
            _texts[i].text = text;
        }
    }

    public void SetTextWithColor(string text, Color color)
    {
        for (int i = 0; i < _texts.Length; i++)
        {
            _texts[i].text = text;
            _texts[i].color = color;
        }
    }
}
