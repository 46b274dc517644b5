/*
 * Serializable tie-breaker dialogue chunks tied to a CharacterType, in three sets: general,
 * winning and losing.
 */
using System;

[Serializable]
public class CharacterDialogues : Enumel<CharacterType>
{
    public DialogueChunk[] tieBreakerDialogue;
    public DialogueChunk[] winTieBreakerDialogue;
    public DialogueChunk[] loseTieBreakerDialogue;
}
