using System.Collections.Generic;

/// <summary>
/// 재화 변동량 및 보유량 정보
/// </summary>
public class AssetDeltaInfo
{
	/// <summary>
	/// Amount changed per reward type; amtInfo holds the amount held after the change.
	/// </summary>
	public Dictionary<RewardType, int> deltaInfo;
	public Dictionary<RewardType, int> amtInfo;
}
