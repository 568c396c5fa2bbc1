using System;
using UnityEngine;

// the list of energy packs bought with gems (energy lack dialog, asset purchase dialog)
public class EnergyPurchaseContext : MonoBehaviour
{
	[SerializeField] ListItemSource _items;

	private Action onPurchaseDone;

	public void Init(Action onPurchaseDone)
	{
		this.onPurchaseDone = onPurchaseDone;
		_items.Binder = delegate (int index, ListItemContext context, object dataObject)
		{
			var ctx = context as AssetPurchaseBtnListItemContext;
			ctx.data = (AssetPurchaseBtnListItemAdapter)dataObject;
			ctx.index = index;
			ctx.onClickHandler = OnClickItem;
		};
		_items.Clear();
		foreach (var item in Def.stockDefinition_c.shopItems.Values)
		{
			if (IsShopItemOf(item, RewardType.energy))
				_items.Add(item);
		}
	}

	private void OnClickItem(string stockName, int amount, GameObject icon)
	{
		PurchaseShopItem(stockName, RewardType.energy, onPurchaseDone);
	}

	public static bool IsShopItemOf(ShopItemPrototype item, RewardType type)
	{
		return item.productType.ToString() == type.ToString();
	}

	// buys a shop item (money, energy) with its price currency
	public static void PurchaseShopItem(string stockName, RewardType type, Action onDone)
	{
		var item = Def.stockDefinition_c.shopItems[stockName];
		int repurchaseCnt = GameData.Account.GetShopItemRepurchaseCnt(stockName);
		if (!item.price.EnsureShopItemRepurchase(repurchaseCnt)
			|| !GameData.EnsureAssetEnough(item.price.currency, item.price.GetPriceOfRepurchase(repurchaseCnt)))
			return;

		new Packet.ShopItemPurchase("shopItems", stockName, type).Send(r =>
		{
			OverlayIconManager.Instance.ShowSimpleNoticeST("PurchaseComplete");
			onDone.CallIfNotNull();
		});
	}
}
