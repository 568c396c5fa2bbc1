using System;
using UnityEngine;

/// <summary>
/// 럭키 상자 재구매 정보(캐릭터 선택창에서 구매횟수 표시)
/// </summary>
public struct LuckyBoxRepurchaseInfo
{
	public int cnt;
	public DateTime expire;

	public int GetCurrentValue()
	{
		return IsNeedToInitCnt() ? 0 : cnt;
	}

	public bool IsNeedToInitCnt()
	{
		// Strictly after expire; at the exact instant the count still applies.
		return Util.SyncUtcNow > expire;
	}
}
