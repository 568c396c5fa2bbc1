// The data of one dress-room stock row: a shop stock or a bag item.
public interface StockListItemUIAdapter
{
	string GetStockId();
	bool IsSelected();
}
