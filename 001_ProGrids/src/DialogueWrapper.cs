using System;

/// <summary>
/// Wraps one dialogue so lists of dialogues can be serialized (a list of arrays cannot).
/// </summary>
[Serializable]
public class DialogueWrapper
{
	public DialogueChunk[] dialogue = new DialogueChunk[0];
}
