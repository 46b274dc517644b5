using System;
using UnityEngine;

/// <summary>
/// One page of dialogue: the line, who says it and how. Serialized in arrays on payloads and quests,
/// and edited in place by callers (speaker, text), so it is a class.
/// </summary>
[Serializable]
public class DialogueChunk
{
	/// <summary>
	/// Normal is 0, so a chunk serialized before chunk types existed reads as a plain line.
	/// </summary>
	public enum ChunkType
	{
		Normal,
		Choice,
	}

	/// <summary>
	/// The line itself; it is a localization term and may hold {KEY} tokens that the dialogue
	/// panel's dynamic replaces fill in.
	/// </summary>
	[TextArea]
	public string dialogue = string.Empty;
	public CharacterType character = CharacterType.None;
	public EmoteType emote = EmoteType.None;
	public bool loopEmote = false;
	public ChunkType chunkType = ChunkType.Normal;
	/// <summary>
	/// Only read for Choice chunks.
	/// </summary>
	public DialogueResponseOption[] responses = new DialogueResponseOption[0];
	/// <summary>
	/// Set by the dialogue panel when the reader picks one of the responses.
	/// </summary>
	[HideInInspector]
	public int chosenResponseID = 0;

	public DialogueChunk()
	{
	}

	public DialogueChunk(string inDialogue, CharacterType inCharacter)
	{
		dialogue = inDialogue;
		character = inCharacter;
	}

	public DialogueChunk(string inDialogue, CharacterType inCharacter, EmoteType inEmote, bool inLoopEmote)
	{
		dialogue = inDialogue;
		character = inCharacter;
		emote = inEmote;
		loopEmote = inLoopEmote;
	}
}
