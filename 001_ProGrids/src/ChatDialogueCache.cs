using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every line NPCs can say when chatted to: hints anyone may give, and lines tied to a character
/// or a biome. ChatTrigger draws from it through AdventureManager.
/// </summary>
[CreateAssetMenu(fileName = "ChatDialogueCache", menuName = "Sausage/Chat Dialogue Cache")]
public class ChatDialogueCache : ScriptableObject
{
	[Serializable]
	public class CharacterChatDialogues : Enumel<CharacterType>
	{
		public List<DialogueWrapper> dialogues = new List<DialogueWrapper>();
	}

	[Serializable]
	public class BiomeChatDialogues : Enumel<Biome>
	{
		public List<DialogueWrapper> dialogues = new List<DialogueWrapper>();
	}

	public List<DialogueWrapper> hintChatDialogues = new List<DialogueWrapper>();

	[SerializeField]
	private List<CharacterChatDialogues> _characterChatDialogues = new List<CharacterChatDialogues>();
	[SerializeField]
	private List<BiomeChatDialogues> _biomeChatDialogues = new List<BiomeChatDialogues>();

	private void OnValidate()
	{
		EnumelUtils.ValidateData<CharacterType, CharacterChatDialogues>(_characterChatDialogues);
		EnumelUtils.ValidateData<Biome, BiomeChatDialogues>(_biomeChatDialogues);
	}

	/// <summary>
	/// Returns null when the character has no entry.
	/// </summary>
	public List<DialogueWrapper> GetCharacterChatDialogues(CharacterType character)
	{
		for (int i = 0; i < _characterChatDialogues.Count; i++)
		{
			if (_characterChatDialogues[i].enumType == character)
			{
				return _characterChatDialogues[i].dialogues;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns null when the biome has no entry.
	/// </summary>
	public List<DialogueWrapper> GetBiomeChatDialogues(Biome biome)
	{
		for (int i = 0; i < _biomeChatDialogues.Count; i++)
		{
			if (_biomeChatDialogues[i].enumType == biome)
			{
				return _biomeChatDialogues[i].dialogues;
			}
		}

		return null;
	}
}
