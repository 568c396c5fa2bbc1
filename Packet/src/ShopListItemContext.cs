// A shop row: a dress-room stock row fed with a shop stock.
public class ShopListItemContext : DressRoomStockListItemContext
{
	/// <summary>
	/// The adapter's GetStockId and IsSelected read stockId and isSelect directly.
	/// </summary>
	public class DataPrototype : StockListItemUIAdapter
	{
		public string stockId;
		public StockPrototypeBase stockInfo;
		public bool isSelect;
		public bool forceLock;
		public bool isDesign;
		public bool forGift;

		public string GetStockId()
		{
			return stockId;
		}

		public bool IsSelected()
		{
			return isSelect;
		}
	}
}
