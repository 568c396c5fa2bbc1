/*
 * Lists another account's costumes as stock entries and opens the acquisition-path dialog for the
 * tapped one. Awake installs the binder that gives each row its data, index and click handler, and
 * Init clears the list and refills it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CostumeViewDialog : ModalPanel
{
	[SerializeField] ListItemSource items;
	[SerializeField] Text _labelNoti;

	protected override void Awake()
	{
		base.Awake();

		items.Binder = (index, gameObject, dataObject) =>
		{
			var ctx = gameObject as DressRoomStockListItemContext;
			ctx.data = (StockListItemUIAdapter)dataObject;
			ctx.index = index;
			ctx.OnClickHandler = OnClick;
		};
	}

	public void Init(string accountName, List<SimpleCostumeInfo> costumeList)
	{
		items.Clear();

		int count = costumeList.Count;
		for (int i = 0; i < count; i++)
		{
			string stockId = costumeList[i].di;
			items.Add(new ShopListItemContext.DataPrototype
			{
				stockId = stockId,
				stockInfo = Def.stockDefinition.GetStockInfo(stockId),
				isSelect = false,
				isDesign = false
			});
		}

		_labelNoti.text = string.Format(ST.Get("formatCostumeViewDialogNotiLabel"), accountName);
	}

	public void OnClick(int idx)
	{
		// The entry is read back as the adapter type that the binder also casts to.
		var selected = (StockListItemUIAdapter)items[idx];
		UI.Appear<ItemAcquisitionPathDialog>(delegate (ItemAcquisitionPathDialog p) {
			// Opens the dialog with the ranking shop path as its entry source.
			p.Init(selected.GetStockId(), GA.PathIntoShop.Ranking);
		});
	}
}
