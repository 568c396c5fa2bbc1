/*
 * Fills a list source with one stock item per costume, looked up by its di. The binder set in
 * Awake assigns each row's data and index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ViewCostumeListDialog : ModalPanel
{
	[SerializeField]
	private ListItemSource _items;


	protected override void Awake()
	{
		base.Awake();

		_items.Binder = (index, gameObject, dataObject) =>
		{
			var ctx = gameObject as DressRoomStockListItemContext;
			ctx.data = (StockListItemUIAdapter)dataObject;
			ctx.index = index;
		};
	}

	/** @brief 둘러보기 다이얼로그의 상점 목록을 tux id로 초기화한다. */
	public void Init(List<CostumeInfo> costumes)
	{
		// Clearing first makes each Init replace the previous list instead of appending.
		_items.Clear();

		foreach (var bundle in costumes)
		{
			_items.Add(new ShopListItemContext.DataPrototype()
			{
				stockId = bundle.di,
				stockInfo = Def.stockDefinition.GetStockInfo(bundle.di),
				isSelect = false,
				isDesign = false,
			});
		}
    }
}
