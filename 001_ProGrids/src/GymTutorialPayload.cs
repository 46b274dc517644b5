/*
 * Holds the gym tutorial's scene references: three action highlight images, the exit trigger and
 * five dialogue sequences, each returned by its own getter. It has no logic and changes no state,
 * so the order these are shown in is set entirely by the caller.
 */
using UnityEngine;
using UnityEngine.UI;


public class GymTutorialPayload : EvreNix
{
    [SerializeField]
    Image _kickHighlight;
    [SerializeField]
    Image _jumpStompHighlight;
    [SerializeField]
    Image _flopHighlight;
    [SerializeField]
    GoToLevelTrigger _exitTrigger;

    /// <summary>
    /// Each getter returns the serialized array itself, not a copy, so edits made by callers change
    /// this component's data.
    /// </summary>
    [SerializeField]
    private DialogueChunk[] _gymIntroAndJumpDialogue;
    [SerializeField]
    private DialogueChunk[] _stompKickDialogue;
    [SerializeField]
    private DialogueChunk[] _goToPunchingBagsDialogue;
    [SerializeField]
    private DialogueChunk[] _flopHeadDialogue;
    [SerializeField]
    private DialogueChunk[] _finishedDialogue;

    public Image GetKickHighlight()
    {
        return _kickHighlight;
    }

    public Image GetJumpStompHighlight()
    {
        return _jumpStompHighlight;
    }

    public Image GetFlopHighlight()
    {
        return _flopHighlight;
    }

    public GoToLevelTrigger GetExitTrigger()
    {
        return _exitTrigger;
    }

    public DialogueChunk[] GetGymIntroAndJumpDialogue()
    {
        return _gymIntroAndJumpDialogue;
    }

    public DialogueChunk[] GetStompKickDialogue()
    {
        return _stompKickDialogue;
    }

    public DialogueChunk[] GetGoToPunchingBagsDialogue()
    {
        return _goToPunchingBagsDialogue;
    }

    public DialogueChunk[] GetFlopHeadDialogue()
    {
        return _flopHeadDialogue;
    }

    public DialogueChunk[] GetFinishedDialogue()
    {
        return _finishedDialogue;
    }
}
