/*
 * An audition reward tier: the condition a result must meet and the rewards it grants.
 */
using System.Collections.Generic;

public class RewardAuditionRankInfoPrototype
{
	public class ConditionPrototype
	{
		public RewardAuditionCoditionType type;
		public int param;	// rank, or top percent
	}

	public ConditionPrototype condition;
	public List<CReward> rewards;
}
