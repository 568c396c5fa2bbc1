/*
 * A cart row: setting data redraws its icon and price. An event stock shows its token icon and
 * token cost. Any other stock shows its price currency and adjusted price. The remove button
 * reports the row's index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// A stock put in the shopping cart: its costume and price, and a button to take it out.
public class CartListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public string stockId;
		public StockPrototypeBase stockInfo;
	}

	[SerializeField]
	UIItemIconBase _icon;
	[SerializeField]
	Text _textPrice;
	[SerializeField]
	UICurrencyIcon _currency;
	[SerializeField]
	RawImage _tokenIcon;

	public int index;
	public Action<int> OnRemove;

	DataPrototype _data;
	public DataPrototype data
	{
		get
		{
			return _data;
		}
		set
		{
			_data = value;
			UpdateUI();
		}
	}

	void UpdateUI()
	{
		_icon.Set(_data.stockId);
		// Only EventStockPrototype stocks are priced in tokens; the cast gives null for every
		// other stock.
		var eventStock = _data.stockInfo as EventStockPrototype;
		_currency.gameObject.SetActive(eventStock == null);
		_tokenIcon.gameObject.SetActive(eventStock != null);
		if (eventStock != null)
		{
			_textPrice.text = ST.GetDigitGroupingNumber(eventStock.cost);
			// The token icon is read from an asset bundle at once, so it must already be loaded.
			_tokenIcon.texture = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, eventStock.tokenIconName);
		}
		else
		{
			_currency.currency = _data.stockInfo.price.currency;
			_textPrice.text = ST.GetDigitGroupingNumber(_data.stockInfo.price.AdjustedPrice);
		}
	}

	public void OnClickRemove()
	{
		// Passes index as it was last set on this row.
		OnRemove.CallIfNotNull(index);
	}
}
