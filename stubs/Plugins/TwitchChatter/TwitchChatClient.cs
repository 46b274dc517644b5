// Stand-in for TwitchChatter's TwitchChatClient (a MonoBehaviour in the global namespace, as TwitchManager names it
// without a using). No network: JoinChannel records the channel and tells the channel-joined listeners on the
// client's next Update; the host hands chat lines in with ReceiveChat while a channel is joined.
using System.Collections.Generic;
using TwitchChatter;
using UnityEngine;

public class TwitchChatClient : MonoBehaviour
{
	private readonly List<ChatMessageListener> _chatListeners = new List<ChatMessageListener>();
	private readonly List<ChannelJoinedListener> _channelJoinedListeners = new List<ChannelJoinedListener>();
	private readonly List<string> _joinedChannels = new List<string>();
	private readonly List<string> _pendingJoinNotices = new List<string>();

	public void AddChatListener(ChatMessageListener listener)
	{
		_chatListeners.Add(listener);
	}

	public void AddChannelJoinedListener(ChannelJoinedListener listener)
	{
		_channelJoinedListeners.Add(listener);
	}

	/// <summary>Channels joined and not left.</summary>
	public IList<string> JoinedChannels { get { return _joinedChannels.AsReadOnly(); } }

	public void JoinChannel(string channelName)
	{
		string channel = Normalize(channelName);
		if (channel.Length == 0 || _joinedChannels.Contains(channel))
		{
			return;
		}
		_joinedChannels.Add(channel);
		_pendingJoinNotices.Add(channel);
	}

	public void LeaveChannel(string channelName)
	{
		string channel = Normalize(channelName);
		_joinedChannels.Remove(channel);
		_pendingJoinNotices.Remove(channel);
	}

	/// <summary>
	/// Host hook: delivers a chat line from userName to the chat listeners, as if sent in the first joined channel.
	/// Ignored (returns false) while no channel is joined. A line starting "/me " arrives as an Action message.
	/// </summary>
	public bool ReceiveChat(string userName, string text)
	{
		if (_joinedChannels.Count == 0)
		{
			return false;
		}
		text = text ?? string.Empty;
		var message = new TwitchChatMessage
		{
			channelName = _joinedChannels[0],
			userName = userName,
			userNameColor = null,
			chatMessagePlainText = text,
			type = TwitchChatMessage.TwitchChatMessageType.Chat
		};
		if (text.StartsWith("/me "))
		{
			message.chatMessagePlainText = text.Substring(4);
			message.type = TwitchChatMessage.TwitchChatMessageType.Action;
		}
		foreach (ChatMessageListener listener in _chatListeners.ToArray())
		{
			listener(ref message);
		}
		return true;
	}

	private void Update()
	{
		if (_pendingJoinNotices.Count == 0)
		{
			return;
		}
		string[] joined = _pendingJoinNotices.ToArray();
		_pendingJoinNotices.Clear();
		foreach (string channel in joined)
		{
			foreach (ChannelJoinedListener listener in _channelJoinedListeners.ToArray())
			{
				listener(channel);
			}
		}
	}

	private static string Normalize(string channelName)
	{
		return (channelName ?? string.Empty).Trim();
	}
}
