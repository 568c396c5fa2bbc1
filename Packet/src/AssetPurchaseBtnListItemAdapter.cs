// A product shown by an AssetPurchaseBtnListItemContext.
public interface AssetPurchaseBtnListItemAdapter
{
	string GetStockName();
	int GetCount();
	float GetPriceFake();
	float GetPriceActual();
	string GetIconName();
	Currency GetCurrency();
}
