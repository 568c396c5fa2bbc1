using UnityEngine;

// A row showing a costume of the bag.
public class MyBagListItemContextBase : ListItemContext
{
	public class DataPrototype : StockListItemUIAdapter
	{
		public CItem item;			// null for a costume not owned (hope, recommend lists)
		public string costumeId;	// the costume when item is null
		public bool isSelect;

		public string GetStockId()
		{
			// The stock id is the owned item's id, or costumeId for a row with no owned item.
			return item != null ? item.itemId : costumeId;
		}

		public bool IsSelected()
		{
			return isSelect;
		}
	}

	protected DataPrototype bagData;

	// the bag item shown, null when the row shows no owned item
	public CItem item
	{
		get
		{
			// Null both when no data is bound and when the costume is not owned.
			return bagData != null ? bagData.item : null;
		}
	}
}
