/*
 * Keeps the messenger's local state in static fields and files under
 * Application.persistentDataPath, each file named with the account id stripped of colons. The chat
 * room manager and the unread counts are rebuilt whenever GameData.Account.id changes; talk lists
 * are cached per file name and the whole list is rewritten as JSON after each change.
 * OnNewMsgReach hands a received message to the open talk's handler, the tab menu, badge listeners
 * and the pop-up listener, in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// The messenger's local side: chat rooms, the talk kept on the device, new message counts, and who is told of a new message.
public static class MessengerManager
{
	/// <summary>
	/// With 45 talks LoadTalkList returns indexes 25 to 44, then LoadPrevTalkList gives 5 to 24,
	/// then 0 to 4, then an empty list.
	/// </summary>
	const int TALK_PAGE_SIZE = 20;

	/// <summary>
	/// Built lazily and replaced when the account differs from chatRoomAccountId, so one account's
	/// rooms never serve another.
	/// </summary>
	static ChatRoomManager chatRoomManager;
	static string chatRoomAccountId;

	/// <summary>
	/// Keyed by file name, which holds both account and friend, so different accounts' talks never
	/// share an entry.
	/// </summary>
	static Dictionary<string, List<CMessengerTalkElem>> talkCache = new Dictionary<string, List<CMessengerTalkElem>>();
	/// <summary>
	/// Start index of the oldest page handed out per talk file; LoadTalkList resets it and
	/// LoadPrevTalkList moves it back.
	/// </summary>
	static Dictionary<string, int> loadedFromIdx = new Dictionary<string, int>();

	/// <summary>
	/// Unread count and last message time per friend id, loaded for the account in
	/// newMsgCntAccountId.
	/// </summary>
	static Dictionary<string, CMessengerCntInfo> newMsgCnts;
	static string newMsgCntAccountId;

	static OnMessengerMessageRecievedListener showMsgListener;
	static OnMessengerMessageRecievedListener inTabMenuListener;
	static List<OnMessengerMessageRecievedListener> badgeListeners = new List<OnMessengerMessageRecievedListener>();
	/// <summary>
	/// One handler per friend; adding another for the same friend replaces it.
	/// </summary>
	static Dictionary<string, OnMessengerMessageRecievedListener> newMsgHandlers = new Dictionary<string, OnMessengerMessageRecievedListener>();
	static Action<MessengerPanelState> onChangeMessengerPanelState;

	#region files

	public static void WriteToFile(string fileName, string data)
	{
		File.WriteAllText(Path.Combine(Application.persistentDataPath, fileName), data);
	}

	public static string ReadJsonFromFile(string fileName)
	{
		string path = Path.Combine(Application.persistentDataPath, fileName);
		// A missing file gives null, which callers treat like an empty file.
		return File.Exists(path) ? File.ReadAllText(path) : null;
	}

	static string GetAccountKey()
	{
		// Strips colons so the id can sit inside a file name.
		return GameData.Account.id.Replace(":", string.Empty);
	}

	#endregion

	#region chat rooms

	static ChatRoomManager ChatRooms
	{
		get
		{
			if (chatRoomManager == null || chatRoomAccountId != GameData.Account.id)
			{
				chatRoomManager = new ChatRoomManager();
				chatRoomAccountId = GameData.Account.id;
			}
			return chatRoomManager;
		}
	}

	public static List<CChatRoomItem> LoadChatRoomItems()
	{
		return ChatRooms.LoadChatRoomItems();
	}

	public static void AddChatRoomItem(string friendId, CMessengerTalkElem talkElem)
	{
		ChatRooms.AddChatRoomItem(friendId, talkElem);
	}

	public static void UpdateFriendsInfo(List<CFriend> friends)
	{
		ChatRooms.UpdateFriendsInfo(friends);
	}

	// the messenger master's room, dated by its last message
	public static CChatRoomItem LoadMessengerAdminChatRoom()
	{
		string adminId = Def.messengerDefinition.messengerAdminId;
		List<CMessengerTalkElem> talks = GetTalks(adminId);
		// The last talk kept on the device gives the base time, 0 when there is none; the unread
		// record's time wins if later.
		long lastMsgTime = talks.Count > 0 ? talks[talks.Count - 1].time : 0;
		CMessengerCntInfo cntInfo;
		if (NewMsgCnts.TryGetValue(adminId, out cntInfo))
		{
			lastMsgTime = Math.Max(lastMsgTime, cntInfo.lastMsgTime);
		}
		return new CChatRoomItem(CFriend.GetMessengerMasterFriend(), lastMsgTime);
	}

	#endregion

	#region talk kept on the device

	static string GetTalkFileName(string friendId)
	{
		// Account "a:1" and friend "f:2" give "talklist_a1_f2".
		return "talklist_" + GetAccountKey() + "_" + friendId.Replace(":", string.Empty);
	}

	static List<CMessengerTalkElem> GetTalks(string friendId)
	{
		string fileName = GetTalkFileName(friendId);
		List<CMessengerTalkElem> talks;
		if (!talkCache.TryGetValue(fileName, out talks))
		{
			string json = ReadJsonFromFile(fileName);
			// The file is read only on the first access; an absent or empty file starts an empty
			// list, which is cached too.
			talks = string.IsNullOrEmpty(json) ? new List<CMessengerTalkElem>() : JsonMapper.Deserialize<List<CMessengerTalkElem>>(json);
			talkCache[fileName] = talks;
		}
		return talks;
	}

	static void WriteTalks(string friendId)
	{
		WriteToFile(GetTalkFileName(friendId), JsonMapper.Serialize(GetTalks(friendId)));
	}

	// talkListId is the talk's key on the device
	static void AddTalk(List<CMessengerTalkElem> talks, CMessengerTalkElem talkElem)
	{
		// Numbering continues from the last element: after 1, 2, 3 the next is 4; an empty talk
		// starts at 1.
		talkElem.talkListId = talks.Count > 0 ? talks[talks.Count - 1].talkListId + 1 : 1;
		talks.Add(talkElem);
	}

	// the latest page of the talk with the friend
	public static List<CMessengerTalkElem> LoadTalkList(string friendId)
	{
		List<CMessengerTalkElem> talks = GetTalks(friendId);
		// 7 talks give from 0 and all 7; 30 talks give from 10 and the last 20.
		int from = Math.Max(0, talks.Count - TALK_PAGE_SIZE);
		loadedFromIdx[GetTalkFileName(friendId)] = from;
		return talks.GetRange(from, talks.Count - from);
	}

	// the page before the ones loaded so far; empty at the start of the talk
	public static List<CMessengerTalkElem> LoadPrevTalkList(string friendId)
	{
		List<CMessengerTalkElem> talks = GetTalks(friendId);
		string fileName = GetTalkFileName(friendId);
		int to;
		// Without an earlier load the page ends at the list's end, so the first call acts like
		// LoadTalkList.
		if (!loadedFromIdx.TryGetValue(fileName, out to))
		{
			to = talks.Count;
		}
		// Once from has reached 0, to is 0 too and the range returned is empty.
		int from = Math.Max(0, to - TALK_PAGE_SIZE);
		loadedFromIdx[fileName] = from;
		return talks.GetRange(from, to - from);
	}

	public static void SaveTalkElem(string friendId, CMessengerTalkElem talkElem)
	{
		AddTalk(GetTalks(friendId), talkElem);
		WriteTalks(friendId);
	}

	public static void SaveNewReceivedMsg(string friendId, List<CMessengerTalkElem> newMsgList)
	{
		List<CMessengerTalkElem> talks = GetTalks(friendId);
		foreach (CMessengerTalkElem talkElem in newMsgList)
		{
			// Each new message gets the next talkListId in list order, then the file is written
			// once.
			AddTalk(talks, talkElem);
		}
		WriteTalks(friendId);
	}

	// keeps the talk's reward as received (what callers change before calling this)
	public static void UpdateTalkElem(string friendId, int talkListId)
	{
		// LoadTalkList hands out the cached elements themselves, since GetRange copies references,
		// so changes made to them are saved by this write too.
		CMessengerTalkElem stored = GetTalks(friendId).Find(t => t.talkListId == talkListId);
		if (stored != null && stored.rewardInfo != null)
		{
			stored.rewardInfo.isReceived = true;
		}
		// The file is rewritten even when no element matched.
		WriteTalks(friendId);
	}

	public static void ClearCache(string friendId)
	{
		// The next GetTalks rereads the file, and paging starts over as if never loaded.
		string fileName = GetTalkFileName(friendId);
		talkCache.Remove(fileName);
		loadedFromIdx.Remove(fileName);
	}

	#endregion

	#region new message counts

	static Dictionary<string, CMessengerCntInfo> NewMsgCnts
	{
		get
		{
			// Reloaded from file when first used or when the account has changed.
			if (newMsgCnts == null || newMsgCntAccountId != GameData.Account.id)
			{
				string json = ReadJsonFromFile(GetNewMsgCntFileName());
				newMsgCnts = string.IsNullOrEmpty(json) ? new Dictionary<string, CMessengerCntInfo>() : JsonMapper.Deserialize<Dictionary<string, CMessengerCntInfo>>(json);
				newMsgCntAccountId = GameData.Account.id;
			}
			return newMsgCnts;
		}
	}

	static string GetNewMsgCntFileName()
	{
		return "newmsgcnt_" + GetAccountKey();
	}

	static void WriteNewMsgCnts()
	{
		WriteToFile(GetNewMsgCntFileName(), JsonMapper.Serialize(NewMsgCnts));
	}

	public static int GetNewMsgCntByFriendId(string friendId)
	{
		CMessengerCntInfo cntInfo;
		// A friend never recorded has 0 unread.
		return NewMsgCnts.TryGetValue(friendId, out cntInfo) ? cntInfo.cnt : 0;
	}

	static CMessengerCntInfo GetOrAddCntInfo(string friendId)
	{
		CMessengerCntInfo cntInfo;
		if (!NewMsgCnts.TryGetValue(friendId, out cntInfo))
		{
			cntInfo = new CMessengerCntInfo();
			NewMsgCnts[friendId] = cntInfo;
		}
		return cntInfo;
	}

	public static void SetNewMsgCntByFriendId(string friendId, int cnt)
	{
		// Setting 0 keeps the entry, so its lastMsgTime still dates the room.
		GetOrAddCntInfo(friendId).cnt = cnt;
		WriteNewMsgCnts();
	}

	public static int GetTotalNewMsgCnt()
	{
		int total = 0;
		foreach (CMessengerCntInfo cntInfo in NewMsgCnts.Values)
		{
			total += cntInfo.cnt;
		}
		return total;
	}

	// a message from the friend reached the player: one more unread, and the friend's room moves up
	public static void IncreaseNewMsgCntData(string friendId)
	{
		CMessengerCntInfo cntInfo = GetOrAddCntInfo(friendId);
		// The time is the device's current time when the count rises, not a time carried by the
		// message; the room list is told after the file is written.
		cntInfo.cnt++;
		cntInfo.lastMsgTime = Util.GetCurrentJavascriptTimestamp();
		WriteNewMsgCnts();
		ChatRooms.SetNewMsgCntData(friendId, cntInfo.lastMsgTime);
	}

	#endregion

	#region listeners

	public static void SetShowMsgListener(OnMessengerMessageRecievedListener listener)
	{
		showMsgListener = listener;
	}

	public static void AddBadgeControlListener(OnMessengerMessageRecievedListener listener)
	{
		if (!badgeListeners.Contains(listener))
		{
			badgeListeners.Add(listener);
		}
	}

	public static void RemoveBadgeControlListener(OnMessengerMessageRecievedListener listener)
	{
		badgeListeners.Remove(listener);
	}

	public static void SetInTabMenuListener(OnMessengerMessageRecievedListener listener)
	{
		inTabMenuListener = listener;
	}

	public static void UnsetInTabMenuListener()
	{
		inTabMenuListener = null;
	}

	// the open talk with the friend
	public static void AddNewMsgHandler(string friendId, OnMessengerMessageRecievedListener handler)
	{
		newMsgHandlers[friendId] = handler;
	}

	public static void RemoveNewMsgHandler(string friendId)
	{
		newMsgHandlers.Remove(friendId);
	}

	public static void SetOnchangeMessengerPanelStateCallback(Action<MessengerPanelState> callback)
	{
		onChangeMessengerPanelState = callback;
	}

	public static void SetMessengerPanelState(MessengerState state)
	{
		if (onChangeMessengerPanelState != null)
		{
			// Talk maps to Talk; every other state maps to Tab.
			onChangeMessengerPanelState(state == MessengerState.Talk ? MessengerPanelState.Talk : MessengerPanelState.Tab);
		}
	}

	// the messenger closed: messages may pop up again
	public static void UnsetMessengerPanelState()
	{
		if (onChangeMessengerPanelState != null)
		{
			onChangeMessengerPanelState(MessengerPanelState.Tab);
		}
	}

	// SMessengerMsgReach
	public static void OnNewMsgReach(string friendId, CMessengerTalkElem talkElem)
	{
		OnMessengerMessageRecievedListener handler;
		// The open talk's handler runs first, then the tab menu, badges and finally the pop-up
		// listener.
		if (newMsgHandlers.TryGetValue(friendId, out handler))
		{
			handler.OnMessageReceived(friendId, talkElem);
		}
		if (inTabMenuListener != null)
		{
			inTabMenuListener.OnMessageReceived(friendId, talkElem);
		}
		// Iterates a copy so a listener may add or remove badge listeners during the call.
		foreach (OnMessengerMessageRecievedListener badge in badgeListeners.ToArray())
		{
			badge.OnMessageReceived(friendId, talkElem);
		}
		if (showMsgListener != null)
		{
			showMsgListener.OnMessageReceived(friendId, talkElem);
		}
	}

	#endregion
}
