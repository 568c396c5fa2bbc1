/*
 * Holds one contest entry: when it was applied, the best rank reached and a received flag per
 * rank. The time checks cut appliedDtm down to the hour and treat the entry as a previous contest
 * once 60 minutes have passed since that hour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 콘테스트 참가 정보
/// </summary>
public struct CContestInfo
{
	public DateTime appliedDtm;
	public int maxRank;				// 해당 참가 중 달성한 가장 높은 랭킹(가장 작은 숫자).
	public List<bool> isReceived;
	public bool getBonusReward;		// 보너스 보상을 받았는가?

	public void UpdateMaxRank(int rank)
	{
		// A maxRank below 1 means no rank is recorded yet, so the first rank is taken as it is;
		// after that, only a smaller number replaces it.
		if (maxRank < 1)
			maxRank = rank;
		else
			maxRank = Mathf.Min(maxRank, rank);
	}

	public bool IsNotReceivedRewardExists()
	{
		// isReceived is indexed by rank minus one, and only rewards from the best rank onward are
		// checked, so maxRank 3 scans indices 2 and up.
		int firstIdx = maxRank - 1;
		if (firstIdx > -1)
		{
			for (int i = firstIdx; i < isReceived.Count; ++i)
			{
				if (!isReceived[i])
					return true;
			}
		}

		return false;
	}

	public bool IsRewardAlreadyReceived(int rank)
	{
		return isReceived[rank - 1];
	}

	public bool IsPreviousNotReceivedRewardExists()
	{
		DateTime trimmedAppliedDtm = appliedDtm.TrimDate(ExtensionMethods.DateTimePrecision.Hour);
		if ((Util.SyncUtcNow - trimmedAppliedDtm).TotalMinutes < 60) // 지난 콘테스트가 아님.
			return false;

		return IsNotReceivedRewardExists();
	}

	public bool IsPreviousContestInfo()
	{
		DateTime trimmedAppliedDtm = appliedDtm.TrimDate(ExtensionMethods.DateTimePrecision.Hour);
		return (Util.SyncUtcNow - trimmedAppliedDtm).TotalMinutes >= 60;
	}

	public bool IsNotParticipateCurrentContest()
	{
		DateTime trimmedAppliedDtm = appliedDtm.TrimDate(ExtensionMethods.DateTimePrecision.Hour);
		DateTime curTime = Util.SyncUtcNow;
		if ((curTime - trimmedAppliedDtm).TotalMinutes < 60) // 지난 콘테스트가 아님.
			return false;	

		return curTime.Minute < 50;
	}
}
