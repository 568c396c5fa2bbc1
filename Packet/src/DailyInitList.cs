using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 매일 정해진 시각에 0으로 초기화 되는 리스트 값 관리
/// </summary>
public class DailyInitList<T>
{
	public List<T> list;
	public DateTime lastDtm;

	public List<T> GetCurrentList()
	{
		// After the reset boundary this returns a new empty list. The stored list is left
		// unchanged.
		return IsNeedToInitList() ? new List<T>() : list;
	}

	public bool IsNeedToInitList()
	{
		int dayInc = Util.GetDayDiffBasedOnZeroKST(lastDtm, Util.SyncUtcNow, Def.generalDefinition.dailyInitHour);
		return dayInc > 0;
	}
}
