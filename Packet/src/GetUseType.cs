/// <summary>
/// Kinds of get or use events, from Reward at zero to AuditionCntRefresh.
/// </summary>
public enum GetUseType
{
	Reward,
	Purchase,
	FirstCostumeGet,
	BonusBox,
	SpecialBox,
	SingleAutoRefresh,
	QuizEventTicketPurchase,
	ItemMake,
	FamilyCreate,
	Dye,
	AuditionCntRefresh,
}
