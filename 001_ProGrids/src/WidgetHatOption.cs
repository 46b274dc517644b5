/*
 * Fills one hat choice entry. SetHat shows the hat's sprite, its translated name and a new marker
 * for hats not yet worn; SetColor tints the background and pattern; SetSelected toggles the
 * confirm button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WidgetHatOption : EvreNix {
   [SerializeField]
   private Image _hatImage;
   [SerializeField]
   private TextMeshProUGUI _hatName;

   [SerializeField]
   private Image _backgroundImage;

   [SerializeField]
   private RawImage _patternRaw;

   [SerializeField]
   private Image _newStar;

   private HatType _hatType = HatType.None;

   [SerializeField]
   private Image _confirmButton;

   public HatType GetHatType() {
      return _hatType;
   }

   private void OnEnable() {
      _patternRaw.texture = Tweakables.UI.patternTextures.Random();
   }

   public void SetSelected(bool selected) {
      _confirmButton.gameObject.SetActive(selected);
   }

   public void SetColor(Color color) {
      _backgroundImage.color = color;
      // The pattern is drawn 0.08 darker per colour channel than the background, with alpha
      // unchanged.
      _patternRaw.color = color - new Color(0.08f, 0.08f, 0.08f, 0f);
   }

   public void SetHat(HatType hatType, bool beenWorn) {
      _newStar.gameObject.SetActive(!beenWorn);

      _hatType = hatType;
      _hatImage.sprite = PlayerManager.GetHatSprite(hatType);
      // Zero alpha hides the image when the hat type has no sprite.
      _hatImage.color = _hatImage.color.SetA(_hatImage.sprite ? 1f : 0f);
      _hatName.text = LocUtils.Translate("HatType/" + hatType.ToString()).SplitIntoWordsByCase();
   }
}
