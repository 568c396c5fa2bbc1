// A shop stock or a bag item as the dress-room panels filter their lists.
public interface StockListItemAdapter
{
	string GetStockId();
	bool IsExpired();
	bool IsSameGender();
}
