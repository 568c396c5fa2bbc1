using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 보유한 룰렛 리스트 클래스
/// </summary>
public class CRouletteInventory
{
	public Dictionary<string, int> roulettes;
	public DateTime lastGetDtm; // 마지막으로 친구 룰렛을 받은 시각.
	public Dictionary<string, DateTime> sendableDtmMap = new Dictionary<string, DateTime>(); // 친구에게 보낼 수 있는 시간 정보.

	public DateTime GetNextRouletteAvailableTime()
	{
		// The next time the general daily init hour is reached.
		return Util.GetNextDtmFromFixedHour(Def.generalDefinition.dailyInitHour);
	}

	public bool IsFriendRouletteGettable()
	{
		// 마지막으로 룰렛을 한번도 받지 못했으면 받을 수 있음.
		if (lastGetDtm.IsNull())
			return true;

		// 초기화 시각 기준으로 하루가 지났으면 오늘 받지 않았으니 받을 수 있음.
		return Util.GetDayDiffBasedOnZeroKST(lastGetDtm, Util.SyncUtcNow, Def.generalDefinition.dailyInitHour) > 0;
	}

	public bool IsFriendRouletteSendable(string friendId)
	{
		// 보낸 적이 없으면 보낼 수 있음.
		if (!sendableDtmMap.ContainsKey(friendId) || sendableDtmMap[friendId].IsNull())
			return true;

		// 한번 보낸 적 있는 상황이면 현재 시간 지났는지 보고 판단.
		return sendableDtmMap[friendId] < Util.SyncUtcNow;
	}

	public DateTime GetFriendRouletteSendTime(string friendId)
	{
		// An unknown friend gets a time one minute ago, so it already counts as passed and sending
		// is allowed.
		if (sendableDtmMap.ContainsKey(friendId))
			return sendableDtmMap[friendId];
		else
			return Util.SyncUtcNow.AddMinutes(-1);
	}
}
