/*
 * Countdown panel that shows either a description with a remaining-time number or a start text,
 * never both at once; every enable returns it to the countdown view.
 */
using UnityEngine;
using TMPro;

public class PanelCountdown : PanelBase
{
	[SerializeField]
	private TextMeshProUGUI _descriptionText;
	[SerializeField]
	private TextMeshProUGUI _countdownText;
	[SerializeField]
	private TextMeshProUGUI _startText;

    public TextMeshProUGUI GetStartText()
    {
        return this._startText;
    }
    void OnEnable()
    {
        this.ShowStartText(false);
    }
	/// <summary>
	/// The two groups are always set opposite each other, so passing true hides the description and
	/// countdown.
	/// </summary>
	public void ShowStartText(bool showText)
	{
		this._descriptionText.gameObject.SetActive(!showText);
		this._countdownText.gameObject.SetActive(!showText);
		this.GetStartText().gameObject.SetActive(showText);
	}
	public void SetDescription(string description)
	{
		this._descriptionText.text = description;
	}
	public void SetCountdownTime(int timeRemaining)
	{
		this._countdownText.text = timeRemaining.ToString();
	}
}
