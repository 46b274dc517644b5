/*
 * Serializable bundle of shared settings: spawnable prefabs, the audio mixer, physics layer masks,
 * easing curves, team colors and two colors for each playable character. The only logic is in the
 * three lookup methods. Each one turns a TeamID or CharacterType into the matching color field
 * with a switch, and falls back to a fixed color for any value it does not list.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;

[Serializable]
public class CommonVars
{
    public GameObject respawnBubblePrefab;
    public CollectiblePickup collectiblePrefab;
    public AudioMixer audioMixer;

    /// <summary>
    /// FormerlySerializedAs lets Unity load values saved under the old field name, so renaming
    /// these fields again needs another such attribute or scenes lose their settings.
    /// </summary>
    [FormerlySerializedAs("defaultLayer")]
    public LayerMask commonGroundLayer;
    public LayerMask killVolumeLayer;

    /// <summary>
    /// Each curve starts as an empty AnimationCurve rather than null, so code reading it before it
    /// is edited in the inspector gets a curve with no keys instead of a null reference.
    /// </summary>
    public AnimationCurve bounceOverCurve = new AnimationCurve();
    public AnimationCurve slowInCurve = new AnimationCurve();
    public AnimationCurve easeInCurve = new AnimationCurve();
    public AnimationCurve easeOutCurve = new AnimationCurve();
    public AnimationCurve easeInOutCurve = new AnimationCurve();

    /// <summary>
    /// These are only defaults; values saved in the inspector replace them, and GetTeamColor
    /// returns whatever is stored.
    /// </summary>
    public Color redTeamColor = Color.red;
    public Color blueTeamColor = Color.blue;
    public Color yellowTeamColor = Color.yellow;
    public Color greenTeamColor = Color.green;
    public Color purpleTeamColor = new Color(1f, 0f, 1f);
    public Color pinkTeamColor = new Color(1f, .7f, 0f);
    public Color orangeTeamColor = new Color(1f, .7f, .7f);
    public Color tealTeamColor = new Color(.3f, .6f, 1f);

    [FormerlySerializedAs("cameraBlockerLayer")]
    public LayerMask cameraFaderLayer;
    [FormerlySerializedAs("cameraBlockerSphereCastRadius")]
    public float cameraFaderSphereCastRadius = .5f;

    /// <summary>
    /// Each character has a primary field, read by GetCharacterColor, and a second field, read by
    /// GetCharacterColor2. Some field names differ from their enum values: CharacterType.Peck uses
    /// the birdie fields and CharacterType.Jaws uses the sharkie fields.
    /// </summary>
    public Color scoutColor = Color.yellow;
    public Color scoutColor2 = Color.yellow;
    public Color sharkieColor = Color.blue;
    public Color sharkieColor2 = Color.blue;
    public Color allieColor = Color.green;
    public Color allieColor2 = Color.green;
    public Color remmyColor = Color.black;
    public Color remmyColor2 = Color.black;
    public Color omnibusColor = Color.cyan;
    public Color omnibusColor2 = Color.cyan;
    public Color piotrColor = Color.white;
    public Color piotrColor2 = Color.white;
    public Color hedgieColor = Color.red;
    public Color hedgieColor2 = Color.red;
    public Color youngColor = Color.blue;
    public Color youngColor2 = Color.blue;
    public Color birdieColor = Color.cyan;
    public Color birdieColor2 = Color.cyan;
    public Color sniffColor = Color.green;
    public Color sniffColor2 = Color.green;
    public Color spitColor = Color.blue;
    public Color spitColor2 = Color.blue;
    public Color flopColor = Color.green;
    public Color flopColor2 = Color.green;
    public Color bonBonColor = Color.red;
    public Color bonBonColor2 = Color.red;
    public Color dirkColor = Color.green;
    public Color dirkColor2 = Color.green;
    /// <summary>
    /// Both character lookups return this for any CharacterType their switches do not list.
    /// </summary>
    public Color noCharacterColor = Color.black;
    
    public Color GetTeamColor(TeamID teamID)
    {
        // Covers eight teams; any other TeamID, including values added to the enum later, falls
        // through to gray.
        switch (teamID)
        {
            case TeamID.Blue: return blueTeamColor;
            case TeamID.Red: return redTeamColor;
            case TeamID.Yellow: return yellowTeamColor;
            case TeamID.Green: return greenTeamColor;
            case TeamID.Purple: return purpleTeamColor;
            case TeamID.Orange: return orangeTeamColor;
            case TeamID.Pink: return pinkTeamColor;
            case TeamID.Teal: return tealTeamColor;
            default: return Color.gray;
        }
    }

    public Color GetCharacterColor(CharacterType character)
    {
        // The mapping is written out by hand. A new character needs a case here and in
        // GetCharacterColor2, or it gets noCharacterColor.
        switch (character)
        {
            case CharacterType.Allie: return allieColor;
            case CharacterType.Peck: return birdieColor;
            case CharacterType.Hedgie: return hedgieColor;
            case CharacterType.Omnibus: return omnibusColor;
            case CharacterType.Piotr: return piotrColor;
            case CharacterType.Remmy: return remmyColor;
            case CharacterType.Scout: return scoutColor;
            case CharacterType.Jaws: return sharkieColor;
            case CharacterType.Young: return youngColor;
            case CharacterType.BonBon: return bonBonColor;
            case CharacterType.Flop: return flopColor;
            case CharacterType.Sniff: return sniffColor;
            case CharacterType.Spit: return spitColor;
            case CharacterType.Dirk: return dirkColor;
            default: return noCharacterColor;
        }
    }
    
    public Color GetCharacterColor2(CharacterType character)
    {
        // Same mapping as GetCharacterColor but with the second colors. There is no second
        // fallback field, so the default is noCharacterColor here too.
        switch (character)
        {
            case CharacterType.Allie: return allieColor2;
            case CharacterType.Peck: return birdieColor2;
            case CharacterType.Hedgie: return hedgieColor2;
            case CharacterType.Omnibus: return omnibusColor2;
            case CharacterType.Piotr: return piotrColor2;
            case CharacterType.Remmy: return remmyColor2;
            case CharacterType.Scout: return scoutColor2;
            case CharacterType.Jaws: return sharkieColor2;
            case CharacterType.Young: return youngColor2;
            case CharacterType.BonBon: return bonBonColor2;
            case CharacterType.Flop: return flopColor2;
            case CharacterType.Sniff: return sniffColor2;
            case CharacterType.Spit: return spitColor2;
            case CharacterType.Dirk: return dirkColor2;
            default: return noCharacterColor;
        }
    }
}
