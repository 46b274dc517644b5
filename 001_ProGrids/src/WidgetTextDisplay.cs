using UnityEngine;
using TMPro;

/// <summary>
/// Thin wrapper that writes strings or numbers into one TextMeshPro text.
/// </summary>
public class WidgetTextDisplay : EvreNix
{
    /// <summary>
    /// The TMPro.Text we use to render out the text
    /// </summary>
    [SerializeField] TextMeshProUGUI _displayText;

    /// <summary>
    /// Returns a reference to the TextMeshProUGUI object we are controlling
    /// </summary>
    public TextMeshProUGUI GetDisplayText()
    {
        return _displayText;
    }

    /// <summary>
    /// Should allow us to update the text of the TMPro we own.
    /// </summary>
    public void UpdateDisplayText(string text)
    {
        _displayText.text = text;
    }

    /// <summary>
    /// Should allow us to update the text of the TMPro we own.
    /// </summary>
    public void UpdateDisplayText(int number)
    {
        _displayText.text = number.ToString();
    }
    /// <summary>
    /// Should allow us to update the text of the TMPro we own.
    /// </summary>
    public void UpdateDisplayText(float number)
    {
        // ToString uses the current culture, so 2.5 can show as "2,5" on some locales.
        _displayText.text = number.ToString();
    }
}
