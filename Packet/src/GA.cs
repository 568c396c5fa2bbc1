// the analytics event names handed to AnalyticsProvider
public static class GA
{
	/// <summary>
	/// Where the shop was entered from; None, the first member, is zero.
	/// </summary>
	public enum PathIntoShop
	{
		None,
		ShopMain,
		WorldTour,
		Contest,
		Audtion,
		MyBag,
		Ranking
	}

	/// <summary>
	/// Level-up action values; the M_ and W_ members come in pairs.
	/// </summary>
	public enum LevelUpAction
	{
		Money,
		Gem,
		PtMoney,
		CtMoney,
		AdMoney,
		NewItemCnt,
		M_ClothesCnt,
		W_ClothesCnt,
		M_WtStageOrder,
		W_WtStageOrder
	}

	public enum WorldTourAction
	{
		Play
	}

	public enum WorldTourStageAction
	{
		Clear,
		AutoClear,
		Fail
	}

	public enum WorldTourFirstClearAction
	{
		FirstClear,
		Level,
		Money,
		Gem,
		PtMoney,
		CtMoney,
		AdMoney
	}

	public enum ContestAction
	{
		Play,
		Chat,
		Emotion,
		RoomUser
	}

	public enum AuditionAction
	{
		Enter,
		RewRecord
	}

	public enum PictorialAction
	{
		TakeShoot
	}

	public enum EnqueteAction
	{
		Play,
		Reward
	}

	public enum RouletteAction
	{
		Send,
		Receive
	}

	/// <summary>
	/// A two-way choice; Pack is zero and One is one.
	/// </summary>
	public enum PackOrOne
	{
		Pack,
		One
	}

	public enum NewItemAction
	{
		Buy
	}

	/// <summary>
	/// The same shape as PackOrOne: Gem is zero and Ticket is one.
	/// </summary>
	public enum GemOrTicket
	{
		Gem,
		Ticket
	}

	public enum CollectionAction
	{
		Complete
	}
}
