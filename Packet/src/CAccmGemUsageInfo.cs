using System;
using UnityEngine;

/// <summary>
/// 누적 젬 소모 정보
/// </summary>
public struct CAccmGemUsageInfo
{
	public string eventId;
	public int amt;
	public int rewardCnt;
	public DateTime? expireAt; // 이벤트 만료시각이 null이면 진행 중인 이벤트 정보가 없다는 뜻.

	public int GetAmt()
	{
		if (expireAt == null)
			return 0;

		DateTime nowtime = Util.SyncUtcNow;
		// At exactly expireAt the amount still counts; only later times read as zero.
		if (nowtime > expireAt.Value)
			return 0;

		return amt;
	}

	public int GetRewardCnt()
	{
		// Same expiry rule as GetAmt.
		if (expireAt == null)
			return 0;

		DateTime nowtime = Util.SyncUtcNow;
		if (nowtime > expireAt.Value)
			return 0;

		return rewardCnt;
	}
}
