// A gem product: its bonus amount and its first-purchase event.
public interface AssetGemPurchaseBtnListItemAdapter : AssetPurchaseBtnListItemAdapter
{
	string GetPid();
	int GetOrgCount();
	int GetBonusCount();
	/// <summary>
	/// Nullable: null when the product carries no first-purchase event.
	/// </summary>
	CFirstPurchaseEventInfo? GetFirstPurchaseEventInfo();
}
