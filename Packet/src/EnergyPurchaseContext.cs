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
		// Every row context must be an AssetPurchaseBtnListItemContext and every data object an
		// adapter. Another context type gives a null here and a failure on the next line.
		_items.Binder = delegate (int index, ListItemContext context, object dataObject)
		{
			var ctx = context as AssetPurchaseBtnListItemContext;
			ctx.data = (AssetPurchaseBtnListItemAdapter)dataObject;
			ctx.index = index;
			ctx.onClickHandler = OnClickItem;
		};
		// Cleared first, so a second Init does not list the energy packs twice.
		_items.Clear();
		foreach (var item in Def.stockDefinition_c.shopItems.Values)
		{
			if (IsShopItemOf(item, RewardType.energy))
				_items.Add(item);
		}
	}

	private void OnClickItem(string stockName, int amount, GameObject icon)
	{
		PurchaseShopItem(stockName, RewardType.energy, icon, onPurchaseDone);
	}

	public static bool IsShopItemOf(ShopItemPrototype item, RewardType type)
	{
		// Compared as text, so a product matches only when its type name is spelled exactly like
		// the RewardType member.
		return item.productType.ToString() == type.ToString();
	}

	// buys a shop item (money, energy) with its price currency: the server's energy is taken, and what was bought
	// flies from the item's icon to the status bar (the animation the packet reserved)
	public static void PurchaseShopItem(string stockName, RewardType type, GameObject icon, Action onDone)
	{
		var item = Def.stockDefinition_c.shopItems[stockName];
		int repurchaseCnt = GameData.Account.GetShopItemRepurchaseCnt(stockName);
		// The repurchase count picks the price. Nothing is sent when the repurchase check or the
		// balance check fails.
		if (!item.price.EnsureShopItemRepurchase(repurchaseCnt)
			|| !GameData.EnsureAssetEnough(item.price.currency, item.price.GetPriceOfRepurchase(repurchaseCnt)))
			return;

		new Packet.ShopItemPurchase("shopItems", stockName, type).Send(r =>
		{
			// A null energy in the reply leaves the local energy untouched.
			if (r.energy != null)
			{
				GameData.Account.energy.lastUpdate = r.energy.lastUpdate;
				GameData.Account.energy.value = r.energy.value;
			}
			foreach (var reward in r.rewards)
			{
				UI.instance.effectCanvas.StartAnimation(reward, icon);
			}
			OverlayIconManager.Instance.ShowSimpleNoticeST("PurchaseComplete");
			onDone.CallIfNotNull();
		});
	}
}
