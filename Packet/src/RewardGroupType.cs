// CReward.GetGroupType parses the remaining RewardType names into this type.
public enum RewardGroupType
{
	/// <summary>
	/// Renaming a member breaks the parse of the RewardType name that matches it.
	/// </summary>
	currency,
	ticket,
	voucher,
	costume,
	exp,
	energy,
	material,
	design,
	dye,
	roulette,
	eventToken,
	userFrame,
	dmExp,
}
