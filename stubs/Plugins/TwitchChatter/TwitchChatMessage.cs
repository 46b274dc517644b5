// Stand-in for TwitchChatter's chat message and listener delegates. No network: messages are built by
// TwitchChatClient.ReceiveChat from lines the host hands it.
namespace TwitchChatter
{
	public class TwitchChatMessage
	{
		public enum TwitchChatMessageType
		{
			/// <summary>An ordinary chat line.</summary>
			Chat,
			/// <summary>A "/me" line; chatMessagePlainText holds the text after "/me ".</summary>
			Action
		}

		public string channelName;
		public string userName;
		/// <summary>The user's name colour as "#rrggbb", or null when the user has not set one.</summary>
		public string userNameColor;
		public string chatMessagePlainText;
		public TwitchChatMessageType type;
	}

	public delegate void ChatMessageListener(ref TwitchChatMessage message);

	public delegate void ChannelJoinedListener(string channelName);
}
