/*
 * Serializable dialogue for a toy, with one set for discovery and one for revisits.
 */
using UnityEngine;

[System.Serializable]
public class ToyDialogue : Enumel<ToyType>
{
    public DialogueChunk[] discoverDialogue;
    public DialogueChunk[] revisitDialogue;
}
