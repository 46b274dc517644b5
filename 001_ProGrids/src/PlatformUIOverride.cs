/*
 * Swaps a UI element's localized text, sprite and color when it is shown for a matching platform.
 * On enable it hands itself to the UI manager's platform icon refresh, if that manager exists.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlatformUIOverride : EvreNix {

    [SerializeField] private PlatformID _overridePlatform;
    [SerializeField] private string _textOverride;
    [SerializeField] private Sprite _spriteOverride;
    [SerializeField] private Color _colorOverride = Color.white;

    private void OnEnable() {
        if (UIManager.DoesExist()) {
            UIManager.RefreshPlatformIcons( this, null );
        }
    }

    public void ShowPlatform( PlatformID platformID ) {
        // PlatformID is treated as bit flags: the override applies when the shown platform shares
        // any bit with _overridePlatform, so one override can cover several platforms.
        if ((platformID & _overridePlatform) != PlatformID.None) {
            TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();
            if (text) {
                text.text = new LocalizedString( _textOverride ).ToString();
                text.color = _colorOverride;
            }
            Image image = GetComponent<Image>();
            if (image) {
                image.sprite = _spriteOverride;
                image.color = _colorOverride;
            }
        }
    }
    
}
