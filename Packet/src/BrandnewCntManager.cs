/*
 * Counts the brandnew items whose period has not ended by keeping a list of end timestamps;
 * Initialize loads and sorts it, OnAddItem appends to it, and GetBrandnewCnt drops the passed
 * entries before counting.
 */
using System.Collections.Generic;

/// <summary>
/// 스테이지 Brandnew 아이템 개수 관련 모듈
/// </summary>

public class BrandnewCntManager {
	private List<int> brandnewTimestamps = new List<int>();
		
	public void Initialize(List<int> timestamps)
	{
		brandnewTimestamps.Clear();
		if (!timestamps.IsNullOrEmpty())
		{
			brandnewTimestamps.AddRange(timestamps);
			brandnewTimestamps.Sort();
		}
	}

	public int GetBrandnewCnt()
	{
		if (brandnewTimestamps.IsNullOrEmpty())
			return 0;

		int idx = -1;
		int curTimestamp = Util.GetCurrentUtcTimestamp();
		for (int i = 0; i < brandnewTimestamps.Count; ++i)
		{
			// The scan stops at the first timestamp not yet passed, so only a leading run is
			// removed: with [100, 200, 300] at time 250, idx ends at 1, two entries go and the
			// count is 1.
			if (curTimestamp > brandnewTimestamps[i])
				idx = i;
			else
				break;
		}
		if (idx > -1)
			brandnewTimestamps.RemoveRange(0, idx + 1);

		return brandnewTimestamps.Count;
	}

	public void OnAddItem(CItem item)
	{
		bool brandnewItem = item.IsBrandnewItem();
		if (brandnewItem)
		{
			int endTimestamp = Util.DateTimeToUnixTimeStamp(Util.GetDateFromObjectId(item.id).AddDays(Def.generalDefinition.brandnewItemPeriodDay));
			brandnewTimestamps.Add(endTimestamp);
		}
	}
}
