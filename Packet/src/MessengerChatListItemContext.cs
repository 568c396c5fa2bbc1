using UnityEngine;
using UnityEngine.UI;

// A chat room of the messenger: the friend, the time of the last message and the unread count; a tap opens it.
public class MessengerChatListItemContext : MessengerFriendListItemContextBase
{
	[SerializeField]
	Text _lastMsgTime;
	[SerializeField]
	GameObject _areaNewMsg;
	[SerializeField]
	Text _newMsgCnt;

	public MessengerPanel parent;

	private CChatRoomItem _chatRoom;
	public CChatRoomItem chatRoom
	{
		get
		{
			return _chatRoom;
		}
		set
		{
			_chatRoom = value;
			// Also sets friend, which redraws the name, level and picture.
			friend = _chatRoom.friend;
			// A time of zero or less shows blank. Otherwise the millisecond timestamp is shown in
			// server-local time.
			_lastMsgTime.text = _chatRoom.lastMsgTime > 0
				? Util.GetServerLocalDateTime(Util.JavaScriptTimestampToDateTime(_chatRoom.lastMsgTime)).ToString("MM/dd HH:mm")
				: string.Empty;
		}
	}

	private int _newMsgCount;
	public int newMsgCnt
	{
		get
		{
			return _newMsgCount;
		}
		set
		{
			_newMsgCount = value;
			// The badge hides at zero or below, but the text is still set.
			_areaNewMsg.SetActive(value > 0);
			_newMsgCnt.text = value.ToString();
		}
	}

	public override void onClick()
	{
		parent.InitChatRoom(friend);
	}
}
