/*
 * Keeps the per-account list of messenger chat rooms and mirrors it to a local JSON file named
 * from the account id. Each room holds one friend and the time of that friend's latest message.
 * The list fills lazily: LoadChatRoomItems, UpdateFriendsInfo and SetNewMsgCntData read the file
 * only while the list is empty. When the file has no content, the list is rebuilt from pending
 * messenger rewards the client already holds. Every add, update or removal rewrites the whole
 * file, and items sort newest first.
 */
using System;
using System.Collections.Generic;

public class CChatRoomItem : IComparable<CChatRoomItem> {
	public CFriend friend;
	public long lastMsgTime;
	
	public CChatRoomItem() {}
	
	public CChatRoomItem(CFriend friend, long lastMsgTimeUtc) {
		this.friend = friend;
		this.lastMsgTime = lastMsgTimeUtc;
	}
	
	/// <summary>
	/// Negating the time comparison sorts in descending order, so the latest conversation comes
	/// first: items at times 200 and 100 compare as -1, which puts 200 ahead. A null other counts
	/// as smaller.
	/// </summary>
	public int CompareTo(CChatRoomItem other) {
		if (other == null) {
			return 1;
		}
		
		return -this.lastMsgTime.CompareTo(other.lastMsgTime);
	}
}

public class ChatRoomManager
{
	private List<CChatRoomItem> chatRoomList = new List<CChatRoomItem>();

	private string GetFileName() {
		// Colons are stripped from the account id, so an id "a:b" maps to the file "chatlist_ab".
		return "chatlist_" + GameData.Account.id.Replace(":", string.Empty);
	}
	
	private void _WriteJsonToFile() {
		string jsonData = JsonMapper.Serialize(chatRoomList);
		MessengerManager.WriteToFile(GetFileName(), jsonData);
	}
	
	private void _ReadJsonFromFile() {
		// The list is cleared first so that, if deserialization throws, it is still empty when the
		// catch block writes it back over the unreadable file.
		chatRoomList.Clear();
		
		string jsonData = MessengerManager.ReadJsonFromFile(GetFileName());
		try {
			if (!string.IsNullOrEmpty(jsonData)) {
				chatRoomList =  JsonMapper.Deserialize<List<CChatRoomItem>>(jsonData);
				chatRoomList.Sort();
			} else if (GameData.RemainMessengerRewards.Count > 0) {
				for(int i = 0; i < GameData.RemainMessengerRewards.Count; ++i) {
					if (GameData.RemainMessengerRewards[i].isClientGet) {
						CMessengerTalkElem talkElem = CMessengerTalkElem.MakeFromRemainReward(GameData.RemainMessengerRewards[i]);
						AddChatRoomItem(GameData.RemainMessengerRewards[i].fromAccountId, talkElem);
						MessengerManager.SaveTalkElem(GameData.RemainMessengerRewards[i].fromAccountId, talkElem);
					}
				}
			}
		} catch (Exception) {
			_WriteJsonToFile();
		}
	}
	
	static readonly string chatListNamespace = "chlstId:";

	public List<CChatRoomItem> LoadChatRoomItems() {
		// A filled list is re-sorted in place, and the same list instance is returned, so callers
		// see later changes to it.
		if (chatRoomList.Count > 0) {
			chatRoomList.Sort();
			return chatRoomList;
		}
		
		this._ReadJsonFromFile();
		return chatRoomList;
	}
	
	public void AddChatRoomItem(string senderAccountId, long lastMsgTime) {
		CMessengerTalkElem elem = new CMessengerTalkElem();
		elem.time = lastMsgTime;
		AddChatRoomItem(senderAccountId, elem);
	}
	
	/// <summary>
	/// An existing room is matched by friend id and only has its time updated. A new room needs the
	/// friend object, so it is added and saved inside the GetFriendById callback, once that
	/// callback receives the friend.
	/// </summary>
	public void AddChatRoomItem(string senderAccountId, CMessengerTalkElem talkelem) {
		CChatRoomItem chatRoomItem = null;
		foreach(CChatRoomItem v in chatRoomList) {
			if (v.friend.id == senderAccountId) {
				chatRoomItem = v;
				break;
			}
		}
		if (chatRoomItem != null) {
			chatRoomItem.lastMsgTime = talkelem.time;
			_WriteJsonToFile();
		} else {
			GameData.GetFriendById(senderAccountId, delegate(CFriend friend) {
				chatRoomList.Add(new CChatRoomItem(friend, talkelem.time));
				_WriteJsonToFile();
			});
		}
	}
	
	/// <summary>
	/// Removal stops at the first match, so the enumerator is never advanced after the list
	/// changes. The file is rewritten even when nothing matched.
	/// </summary>
	public void RemoveChatRoomItem(string friendAccountId) {
		foreach(CChatRoomItem v in chatRoomList) {
			if (v.friend.id == friendAccountId) {
				chatRoomList.Remove(v);
				break;
			}
		}
		
		_WriteJsonToFile();
	}
	
	/// <summary>
	/// Replaces each room's stored friend with the object of the same id from the given list, so
	/// saved names and avatars follow the fresh data. Null rooms and null friends are skipped.
	/// </summary>
	public void UpdateFriendsInfo(List<CFriend> friends) {
		if (chatRoomList.Count < 1) {
			_ReadJsonFromFile();
		}
		
		foreach(CChatRoomItem v in chatRoomList) {
			if (v == null) { continue; }
			foreach(CFriend w in friends) {
				if (w == null || v.friend == null) {
					continue;
				}
				if (v.friend.id == w.id) {
					v.friend = w;
					break;
				}
			}
		}
		_WriteJsonToFile();
	}
	
	/// <summary>
	/// The saved list is loaded first when the list is empty, so the time update lands on an
	/// existing room instead of creating a second one.
	/// </summary>
	public void SetNewMsgCntData(string friendAccountId, long lastMsgTime) {
		if (chatRoomList.Count < 1) {
			_ReadJsonFromFile();
		}
		AddChatRoomItem(friendAccountId, lastMsgTime);
	}
}
