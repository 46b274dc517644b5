/*
 * Holds the hat shop tutorial's exit trigger and its three dialogue sequences, each returned
 * unchanged by a getter; the calling code decides when each one is used.
 */
using UnityEngine;


public class HatShopTutorialPayload : EvreNix
{
    [SerializeField]
    GoToLevelTrigger _exitTrigger;

    [SerializeField]
    private DialogueChunk[] _hatTokenExplanationDialogue;
    [SerializeField]
    private DialogueChunk[] _hatCartDialogue;
    [SerializeField]
    private DialogueChunk[] _finishTutorialsDialogue;

    public GoToLevelTrigger GetExitTrigger()
    {
        return _exitTrigger;
    }

    public DialogueChunk[] GetHatTokenExplanationDialogue()
    {
        return _hatTokenExplanationDialogue;
    }

    public DialogueChunk[] GetHatCartDialogue()
    {
        return _hatCartDialogue;
    }

    public DialogueChunk[] GetFinishTutorialsDialogue()
    {
        return _finishTutorialsDialogue;
    }
}
