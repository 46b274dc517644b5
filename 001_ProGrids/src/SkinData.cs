/*
 * Asset for one player skin that exposes its type, character, sprite and material through getters,
 * plus a display name built from the enum names.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Scriptable Objects/Player Skin")]
public class SkinData : ScriptableObject
{
    public SkinType GetSkinType() { return _skinType; }

    public CharacterType GetCharacter() { return _character; }

    public Sprite GetSprite() { return _sprite; }
    
    public Material GetMaterial() { return _material; }

    public string GetDisplayName()
    {
        // Built on the first call and then kept in _displayName. The character's name is removed
        // from the skin type name and appended at the end before the text is split into words.
        if(_displayName == string.Empty)
        {
            string characterString = _character.ToString();
            string nameWithoutCharacter = _skinType.ToString().Replace(characterString, string.Empty);
            _displayName = WadeUtils.SplitIntoWordsByCase(nameWithoutCharacter + characterString);
        }
        return _displayName;
    }

    /// <summary>
    /// Meant to be used for debugging purposes.
    /// </summary>
    public override string ToString()
    {
        return (_character.ToString() + "." + _sprite.ToString() + "." + _material.ToString());
    }
    
    
    [SerializeField] private SkinType _skinType = default;
    [SerializeField] private CharacterType _character = default;
    [SerializeField] private Sprite _sprite = null;
    [SerializeField] private Material _material = null;

    /// <summary>
    /// Private and not serialized, so this cache starts empty again whenever the asset is loaded.
    /// </summary>
    private string _displayName = string.Empty;
}
