// Analytics events (category, action, label, value), handed on to the log provider.
public class AnalyticsProvider : MonoSingleton<AnalyticsProvider>
{
	/// <summary>
	/// Every event goes out with the default LogCode; the number travels as value.
	/// </summary>
	private void Send(string category, string action, string label, long value)
	{
		PhoneInterface.logProvider.Log(default(LogCode), category, action, label, value);
	}

	public void ChangeScreen(PanelContext panel)
	{
		// The action is the panel's runtime class name, with no label or value.
		Send("Screen", panel.GetType().Name, null, 0);
	}

	public void Timing(string category, string name, long milliseconds, string label = null)
	{
		// The value carries the duration in milliseconds.
		Send(category, name, label, milliseconds);
	}

	public void AssetLog(RewardType asset, GetUseType getOrUse, int amount, RewardFromType? from)
	{
		// The action joins the reward type and get or use with "_". The label is the source, or
		// null when none is given.
		Send("Asset", asset + "_" + getOrUse, from.HasValue ? from.Value.ToString() : null, amount);
	}

	public void OnSelectCharacter(Gender gender)
	{
		Send("Character", "Select", gender.ToString(), 0);
	}

	public void OnLevelUp()
	{
		// The value is the account level at the time of the call.
		Send("LevelUp", "Level", null, GameData.Account.GetLev());
	}

	public void LevelUp(GA.LevelUpAction action, int value)
	{
		Send("LevelUp", action.ToString(), null, value);
	}

	public void WorldTour(GA.WorldTourAction action, int countToday)
	{
		Send("WorldTour", action.ToString(), null, countToday);
	}

	public void WorldTourStage(GA.WorldTourStageAction action, int stage, int fanCnt)
	{
		// The stage number becomes the label and the fan count the value.
		Send("WorldTourStage", action.ToString(), stage.ToString(), fanCnt);
	}

	public void WorldTourFirstClear(GA.WorldTourFirstClearAction action, int stage, int value)
	{
		Send("WorldTourFirstClear", action.ToString(), stage.ToString(), value);
	}

	public void WorldTourScore(WorldTourScoreAction action, int stagePk, int starCnt, int value)
	{
		// The label joins the stage key and stars: stage 12 with 3 stars gives "12_3".
		Send("WorldTourScore", action.ToString(), stagePk + "_" + starCnt, value);
	}

	public void Contest(GA.ContestAction action, int value)
	{
		Send("Contest", action.ToString(), null, value);
	}

	public void Audition(GA.AuditionAction action, int countToday)
	{
		Send("Audition", action.ToString(), null, countToday);
	}

	public void Pictorial(GA.PictorialAction action, int countToday)
	{
		Send("Pictorial", action.ToString(), null, countToday);
	}

	public void Enquete(GA.EnqueteAction action)
	{
		Send("Enquete", action.ToString(), null, 0);
	}

	public void Roulette(GA.RouletteAction action, GA.PackOrOne packOrOne)
	{
		Send("Roulette", action.ToString(), packOrOne.ToString(), 0);
	}

	public void NewItem(GA.NewItemAction action, GA.GemOrTicket paidWith)
	{
		Send("NewItem", action.ToString(), paidWith.ToString(), 0);
	}

	public void Collection(GA.CollectionAction action, int haveCnt)
	{
		Send("Collection", action.ToString(), null, haveCnt);
	}

	public void MakeClothes(string costumeType, GA.PathIntoShop path)
	{
		// The costume type is the action and the shop path the label; the value is always 0.
		Send("MakeClothes", costumeType, path.ToString(), 0);
	}

	public void BuyClothes(string costumeType, GA.PathIntoShop path)
	{
		Send("BuyClothes", costumeType, path.ToString(), 0);
	}
}
