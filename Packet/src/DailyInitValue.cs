/*
 * Keeps a counter that reads as zero once a daily reset hour has passed since lastDtm. The reset
 * hour is dailyInitHour when it is set and the general definition's hour when it is null.
 */
using System;
using UnityEngine;

/// <summary>
/// 매일 정해진 시간마다 0으로 리셋되는 값 관리 클래스.
/// </summary>
public struct DailyInitValue
{
	public int value;
	public DateTime lastDtm;
	public int? dailyInitHour;

	public DailyInitValue(int dailyInitHour)
	{
		this.dailyInitHour = dailyInitHour;
		value = 0;
		lastDtm = Util.SyncUtcNow.AddDays(7);
	}

	public int GetCurrentValue()
	{
		return IsNeedToInitCnt() ? 0 : value;
	}

	public bool IsNeedToInitCnt()
	{
		int initHour = GetDailyInitHour();
		int dayInc = Util.GetDayDiffBasedOnZeroKST(lastDtm, Util.SyncUtcNow, initHour);
		return dayInc > 0;
	}

	private int GetDailyInitHour()
	{
		return dailyInitHour == null ? Def.generalDefinition.dailyInitHour : dailyInitHour.Value;
	}

	public DateTime GetNextInitDtm()
	{
		return Util.GetNextDtmFromFixedHour(GetDailyInitHour());
	}
}
