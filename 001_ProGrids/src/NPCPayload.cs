using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Extras spawned onto every NPC: its chat trigger and its emote effects. PlayerNPCInput moves the
/// emote root onto the head bone, so the emotes are looked up under the root, not the payload.
/// </summary>
public class NPCPayload : EvreNix
{
	/// <summary>
	/// Parent of the EmoteTags. Left empty, the parent of the first EmoteTag found is used, or the
	/// payload itself when it has none.
	/// </summary>
	[SerializeField]
	private Transform _emoteRoot;

	private bool _hasChatTrigger;
	private ChatTrigger _chatTrigger;

	private Dictionary<EmoteType, EmoteTag> _emoteMap = new Dictionary<EmoteType, EmoteTag>();

	public ChatTrigger GetChatTrigger()
	{
		if (!_hasChatTrigger)
		{
			_chatTrigger = GetComponentInChildren<ChatTrigger>(true);
			_hasChatTrigger = _chatTrigger;
		}

		return _chatTrigger;
	}

	public Transform GetEmoteRoot()
	{
		if (!_emoteRoot)
		{
			EmoteTag emoteTag = GetComponentInChildren<EmoteTag>(true);
			_emoteRoot = emoteTag && emoteTag.transform.parent ? emoteTag.transform.parent : transform;
		}

		return _emoteRoot;
	}

	/// <summary>
	/// Returns the emote effect of the given type, or null when the NPC has none.
	/// </summary>
	public EmoteTag GetEmote(EmoteType emoteType)
	{
		EmoteTag emoteTag;
		if (!_emoteMap.TryGetValue(emoteType, out emoteTag) || !emoteTag)
		{
			// A miss rebuilds the map, so emotes added after the first lookup are found too.
			_emoteMap.Clear();
			EmoteTag[] emoteTags = GetEmoteRoot().GetComponentsInChildren<EmoteTag>(true);
			for (int i = 0; i < emoteTags.Length; i++)
			{
				if (!_emoteMap.ContainsKey(emoteTags[i].GetEmote()))
				{
					_emoteMap.Add(emoteTags[i].GetEmote(), emoteTags[i]);
				}
			}

			_emoteMap.TryGetValue(emoteType, out emoteTag);
		}

		return emoteTag;
	}
}
