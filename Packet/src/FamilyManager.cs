using System;
using System.Collections.Generic;

// The player's family: its info, members, chat list, boasts; fed by the family packets and the Tcp pushes.
public static class FamilyManager
{
	static CFamily family;
	static Dictionary<string, CFamilyMember> memberMap = new Dictionary<string, CFamilyMember>();
	static List<CFamilyTalkElement> chatList = new List<CFamilyTalkElement>();
	static CFamilyChatCntInfo newChatData = new CFamilyChatCntInfo();
	static Dictionary<BoastType, DateTime> boastReSendTimes = new Dictionary<BoastType, DateTime>();

	public static CFamily GetFamily()
	{
		return family;
	}

	public static Dictionary<string, CFamilyMember> GetMemberMap()
	{
		return memberMap;
	}

	public static bool IsJoinFamily()
	{
		return !GameData.Account.fId.IsNullOrEmpty();
	}

	// the family info is missing, of another family, or new chat came since it was read; or its box is not full, since
	// the members' energy uses fill it and no push tells of them
	public static bool NeedRecieveFamilyInfo()
	{
		return family == null || family._id != GameData.Account.fId || newChatData.cnt > 0
			|| family.box < Def.familyDefinition.maxBoxCnt;
	}

	public static void SetMyFamilyInfo(CFamily newFamily, Dictionary<string, CFamilyMember> newMemberMap)
	{
		// The chat list belongs to one family. A refresh of the same family keeps it, and a
		// different family empties it, so old chat never shows in a new family.
		if (family == null || family._id != newFamily._id)
		{
			chatList.Clear();
		}
		family = newFamily;
		memberMap = newMemberMap;
	}

	public static void LeaveFamily()
	{
		family = null;
		// A new map is made rather than clearing the old one, so a map already handed out by
		// GetMemberMap keeps its entries.
		memberMap = new Dictionary<string, CFamilyMember>();
		chatList.Clear();
		newChatData = new CFamilyChatCntInfo();
	}

	public static CFamilyMember GetFamilyMemberById(string accountId)
	{
		CFamilyMember member;
		// A null id is answered with null before TryGetValue, which would throw on a null key.
		return accountId != null && memberMap.TryGetValue(accountId, out member) ? member : null;
	}

	public static CFamily.FamilyAuthType GetFamilyMemberAuthTypeById(string accountId)
	{
		CFamilyMember member = GetFamilyMemberById(accountId);
		// Unknown ids are treated as plain members, so the panels' rights checks deny them.
		return member != null ? member.authType : CFamily.FamilyAuthType.member;
	}

	#region chat

	// count of new family chat given at character select
	public static void SetNewCahtData(CFamilyChatCntInfo data)
	{
		newChatData = data;
	}

	public static List<CFamilyTalkElement> GetChatList()
	{
		return chatList;
	}

	public static CFamilyTalkElement GetLastChatElem()
	{
		return chatList.Count > 0 ? chatList[chatList.Count - 1] : null;
	}

	// asks the server for the chat not read yet and adds it to the chat list
	public static void RecieveChatList(Action onRecieved)
	{
		new Packet.FamilyGetMsg(GameData.Account.fId).Send(d =>
		{
			if (d.newMsgList != null)
			{
				foreach (string msgJson in d.newMsgList)
				{
					AddChatElem(JsonMapper.Deserialize<CFamilyTalkElement>(msgJson));
				}
			}
			// Reset once the unread chat is fetched, so NeedRecieveFamilyInfo stops asking for the
			// info because of it.
			newChatData.cnt = 0;
			onRecieved.CallIfNotNull();
		});
	}

	public static void AddChatElem(CFamilyTalkElement talkElem)
	{
		switch (talkElem.type)
		{
			case CFamilyTalkElement.FamilyTalkElementType.JoinRequestClear:
				// A clear drops every pending join request row of that sender before the clear
				// itself is appended.
				chatList.RemoveAll(e => e.type == CFamilyTalkElement.FamilyTalkElementType.JoinRequest && e.sender == talkElem.sender);
				break;
			case CFamilyTalkElement.FamilyTalkElementType.Celebrate:
				// The celebration is counted on the boast and still appended, so GetLastChatElem
				// can return it; the panel never shows it as a row.
				AddCelebrate(talkElem.msg, talkElem.sender);
				break;
		}
		// Every element is appended, whatever its type.
		chatList.Add(talkElem);
	}

	// a Celebrate element's msg is the boast owner's id: count the celebrater on that owner's boast
	static void AddCelebrate(string boastOwnerId, string celebraterId)
	{
		// Only the owner's latest boast takes the celebration; with no boast in the list it is
		// dropped.
		CFamilyTalkElement boastElem = chatList.FindLast(e => e.type == CFamilyTalkElement.FamilyTalkElementType.Boast && e.sender == boastOwnerId);
		if (boastElem == null)
		{
			return;
		}
		CFamilyBoastElement boast = JsonMapper.Deserialize<CFamilyBoastElement>(boastElem.msg);
		if (boast.celebrateIds == null)
		{
			boast.celebrateIds = new List<string>();
		}
		// A celebrater is counted once per boast; msg is serialized again only when the list
		// changes.
		if (!boast.celebrateIds.Contains(celebraterId))
		{
			boast.celebrateIds.Add(celebraterId);
			boastElem.msg = JsonMapper.Serialize(boast);
		}
	}

	// others' boasts the player has not celebrated yet
	public static int GetFamilyEnableCelebrateCnt()
	{
		int cnt = 0;
		foreach (CFamilyTalkElement elem in chatList)
		{
			// Non-boast elements and the player's own boasts never count.
			if (elem.type != CFamilyTalkElement.FamilyTalkElementType.Boast || elem.IsMe())
			{
				continue;
			}
			CFamilyBoastElement boast = JsonMapper.Deserialize<CFamilyBoastElement>(elem.msg);
			if (boast.celebrateIds == null || !boast.celebrateIds.Contains(GameData.Account.id))
			{
				cnt++;
			}
		}
		return cnt;
	}

	#endregion

	#region boast

	public static void SetFamilyBoastReSendTime(BoastType boastType, DateTime reSendTime)
	{
		boastReSendTimes[boastType] = reSendTime;
	}

	public static DateTime GetFamilyBoastReSendTime(BoastType boastType)
	{
		DateTime reSendTime;
		// With no recorded time the current time is returned, which passes the <= check, so the
		// boast can be sent.
		return boastReSendTimes.TryGetValue(boastType, out reSendTime) ? reSendTime : Util.SyncUtcNow;
	}

	public static bool IsEnableFamilyBoastSend(BoastType boastType)
	{
		return GetFamilyBoastReSendTime(boastType) <= Util.SyncUtcNow;
	}

	#endregion

	#region recommand

	public static void GetRecommandFamilyList(Action<List<CFamily>> onRecieved)
	{
		SendRecommandFamilyListGet(false, onRecieved);
	}

	// asks the server for a new recommendation
	public static void GetRefreshRecommandFamilyList(Action<List<CFamily>> onRecieved)
	{
		SendRecommandFamilyListGet(true, onRecieved);
	}

	static void SendRecommandFamilyListGet(bool refresh, Action<List<CFamily>> onRecieved)
	{
		new Packet.FamilyRecommandListGet(refresh).Send(d =>
		{
			// A missing list becomes empty, so callers can loop without a null check.
			onRecieved(d.families ?? new List<CFamily>());
		});
	}

	#endregion

	#region Tcp pushes

	// SFamilyMsgReach, SFamilyBoastReach
	public static void OnRecieveNewMsgNoti()
	{
		FamilyPanel panel = UI.GetPanelContextIfExists<FamilyPanel>();
		// Without an open panel and a loaded family the message is only counted; the count makes
		// NeedRecieveFamilyInfo true, so the next open fetches it.
		if (panel != null && family != null)
		{
			panel.OnRecieveNewMsgNoti();
		}
		else
		{
			newChatData.cnt++;
			newChatData.lastMsgTime = Util.GetCurrentJavascriptTimestamp();
		}
	}

	// SFamilyJoinMember
	public static void OnReiceveJoinMemberNoti(CFamily.Member newMember, CFamilyMember detailInfo)
	{
		if (family == null)
		{
			return;
		}
		// A push for a member already listed adds no duplicate. memberCnt always follows the list.
		if (!family.members.Exists(m => m.aId == newMember.aId))
		{
			family.members.Add(newMember);
		}
		family.memberCnt = family.members.Count;
		// The detail entry is set even for a member already listed, replacing the older one.
		memberMap[detailInfo.id] = detailInfo;
	}

	// SFamilyJoinMemberAccept: the player's join request was accepted
	public static void OnReiceveJoinMemberAccept(string familyId)
	{
		// fId is set before the fetch, so IsJoinFamily is already true when the panel refreshes
		// into the family view.
		GameData.Account.fId = familyId;
		new Packet.FamilyInfoGet(familyId).Send(d =>
		{
			SetMyFamilyInfo(d.family, d.memberMap);
			FamilyPanel panel = UI.GetPanelContextIfExists<FamilyPanel>();
			if (panel != null)
			{
				panel.RefreshPanel();
			}
		});
	}

	// SFamilyLeaveMember: a member left or was kicked (maybe the player)
	public static void OnReiceveLeaveMemberNoti(string leaveMemberId)
	{
		// Only a loaded family is trimmed, but the open panels are told in any case.
		if (family != null)
		{
			family.members.RemoveAll(m => m.aId == leaveMemberId);
			family.memberCnt = family.members.Count;
			memberMap.Remove(leaveMemberId);
		}

		FamilyDetailPanel detailPanel = UI.GetPanelContextIfExists<FamilyDetailPanel>();
		if (detailPanel != null)
		{
			detailPanel.OnReiceveLeaveMemberNoti(leaveMemberId);
		}
		FamilyManagePanel managePanel = UI.GetPanelContextIfExists<FamilyManagePanel>();
		if (managePanel != null)
		{
			managePanel.OnReiceveLeaveMemberNoti(leaveMemberId);
		}

		FamilyPanel panel = UI.GetPanelContextIfExists<FamilyPanel>();
		// If the player is the one who left, all family state is dropped and the panel rebuilds
		// into the join view instead of removing one row.
		if (leaveMemberId == GameData.Account.id)
		{
			GameData.Account.fId = null;
			LeaveFamily();
			if (panel != null)
			{
				panel.RefreshPanel();
			}
		}
		else if (panel != null)
		{
			panel.OnReiceveLeaveMemberNoti(leaveMemberId);
		}
	}

	// SFamilyChangeAuthMember: a new representative makes the former one an elder
	public static void OnReiceveChangeAuthMemberNoti(string changedMemberId, CFamily.FamilyAuthType auth)
	{
		foreach (CFamilyMember member in memberMap.Values)
		{
			// One representative at a time: a new representative demotes the current one to elder.
			// The demotion runs before the id check, so a member named representative again ends
			// as representative.
			if (auth == CFamily.FamilyAuthType.represent && member.authType == CFamily.FamilyAuthType.represent)
			{
				member.authType = CFamily.FamilyAuthType.elder;
			}
			if (member.id == changedMemberId)
			{
				member.authType = auth;
			}
		}

		FamilyPanel panel = UI.GetPanelContextIfExists<FamilyPanel>();
		if (panel != null)
		{
			panel.OnReiceveChangeAuthMemberNoti(changedMemberId, auth);
		}
		FamilyDetailPanel detailPanel = UI.GetPanelContextIfExists<FamilyDetailPanel>();
		if (detailPanel != null)
		{
			detailPanel.OnReiceveChangeAuthMemberNoti(changedMemberId, auth);
		}
		FamilyManagePanel managePanel = UI.GetPanelContextIfExists<FamilyManagePanel>();
		if (managePanel != null)
		{
			managePanel.OnReiceveChangeAuthMemberNoti(changedMemberId, auth);
		}
	}

	#endregion
}
