/*
 * Fills a pause-menu card with a player's character sprite on both images, display name and hat
 * coin count, and gives the center a random background color with a pattern 0.08 darker per
 * channel each time it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WidgetPausePlayerInfo : EvreNix
{
    [SerializeField]
    private Image _characterTopImage;
    [SerializeField]
    private Image _characterBottomImage;
    [SerializeField]
    private TextMeshProUGUI _nameText;
    [SerializeField]
    private TextMeshProUGUI _tokenCountText;

    [SerializeField]
    private Image _centerBackground;
    [SerializeField]
    private RawImage _centerPattern;
    [SerializeField]
    private Color[] _centerColorOptions;

    private void OnEnable()
    {
        _centerBackground.color = _centerColorOptions.Random();
        _centerPattern.color = _centerBackground.color - new Color(0.08f, 0.08f, 0.08f, 0);
    }

    public void SetInfo(PlayerInfo info)
    {
        this._characterTopImage.sprite = info.skinData.GetSprite();
        this._characterBottomImage.sprite = info.skinData.GetSprite();
        this._nameText.text = info.GetDisplayName();
        // The count shows as "x" followed by the save's hatCoins, for example x12.
        this._tokenCountText.text = "x" + info.saveData.hatCoins;
    }
}
