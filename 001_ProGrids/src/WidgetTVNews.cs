/*
 * Sets the headline text and replays the ScaleTween found on the same object as that text.
 */
using TMPro;
using UnityEngine;

public class WidgetTVNews : EvreNix
{
    [SerializeField] private TextMeshProUGUI _headlineText;

    private ScaleTween _setTween;

    private void Awake()
    {
        _setTween = _headlineText.GetComponent<ScaleTween>();
    }

    public void SetHeadline(string headlineText)
    {
        _headlineText.text = headlineText;
        _setTween.Play(true);
    }
}
