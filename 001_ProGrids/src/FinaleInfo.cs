/*
 * Holds serializable finale data: a medal result for one character, per-character weights for each
 * award type, and one award's type along with its dialogue lines.
 */
using System;
using UnityEngine;

[Serializable]
public struct FinaleMedalInfo
{
    public FinaleMedalInfo(MedalLevel inLevel, CharacterType inCharacter, bool inIsHuman)
    {
        level = inLevel;
        character = inCharacter;
        isHuman = inIsHuman;
    }

    public MedalLevel level;
    public CharacterType character;
    public bool isHuman;
}

[Serializable]
public class FinaleNPCAwardWeights : Enumel<CharacterType>
{
    /// <summary>
    /// The Range attribute limits editing in the inspector to 0 through 2; values assigned from
    /// code are not clamped.
    /// </summary>
    [Range(0f, 2f)]
    public float athleticismWeight = 1f;
    [Range(0f, 2f)]
    public float sportsmanshipWeight = 1f;
    [Range(0f, 2f)]
    public float curiosityWeight = 1f;
    [Range(0f, 2f)]
    public float styleWeight = 1f;

    public float GetWeight(AwardType awardType)
    {
        switch(awardType)
        {
            case AwardType.Athleticism:
                return athleticismWeight;
            case AwardType.Sportsmanship:
                return sportsmanshipWeight;
            case AwardType.Curiosity:
                return curiosityWeight;
            // Any award type not matched above, Style included, falls back to styleWeight.
            default:
                return styleWeight;
        }
    }
}

[Serializable]
public class FinaleAward
{
    public AwardType GetAwardType() { return _awardType; }

    public DialogueChunk[] GetExplanationDialogue() { return _explanationDialogue; }

    public DialogueChunk[] GetPlayerWinDialogue() { return _playerWinDialogue; }

    public DialogueChunk[] GetOtherWinDialogue() { return _otherWinDialogue; }

    /// <summary>
    /// The getters return these array references themselves, so callers share the serialized
    /// arrays.
    /// </summary>
    [SerializeField] private AwardType _awardType;
    [SerializeField] private DialogueChunk[] _explanationDialogue;
    [SerializeField] private DialogueChunk[] _playerWinDialogue;
    [SerializeField] private DialogueChunk[] _otherWinDialogue;
}
