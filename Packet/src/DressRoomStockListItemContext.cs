/*
 * Setting data keeps it as a StockListItemUIAdapter, also casts it to the bag base class's
 * DataPrototype, and then redraws. UpdateUI branches on whether data is a shop DataPrototype. Shop
 * rows show owned, lock, design, gift and price marks from the stock. Bag rows derive owned, lock
 * and expiry from the base class's item. The three buttons only report the row index to their
 * handlers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// A costume row of the dress-room lists (shop, bag, costume views): a shop stock or a bag item.
public class DressRoomStockListItemContext : MyBagListItemContextBase
{
	[SerializeField]
	protected UIItemIconBase _icon;
	[SerializeField]
	protected GameObject _selected;
	[SerializeField]
	protected GameObject _have;
	[SerializeField]
	protected GameObject _newMark;
	[SerializeField]
	protected GameObject _lock;
	[SerializeField]
	protected GameObject _designMark;
	[SerializeField]
	protected GameObject _giftMark;
	[SerializeField]
	protected GameObject _expired;
	[SerializeField]
	protected GameObject _areaPrice;
	[SerializeField]
	protected Text _textPrice;
	[SerializeField]
	protected UICurrencyIcon _currency;
	[SerializeField]
	protected Button _undressBtn;
	[SerializeField]
	protected Button _allSetWearBtn;

	public int index;
	public Action<int> OnClickHandler;
	public Action<int> OnClickUndress;
	public Action<int> OnClickAllSetWear;

	private StockListItemUIAdapter _data;
	public StockListItemUIAdapter data
	{
		get
		{
			return _data;
		}
		set
		{
			_data = value;
			// The as-cast yields null rather than throwing when the row is not bag data.
			bagData = value as MyBagListItemContextBase.DataPrototype;
			UpdateUI();
		}
	}

	void UpdateUI()
	{
		string costumeId = _data.GetStockId();
		bool selected = _data.IsSelected();
		var shopData = _data as ShopListItemContext.DataPrototype;

		_icon.Set(costumeId);
		_selected.SetActive(selected);
		_newMark.SetActive(GameData.Items.IsNewCostumeId(costumeId));
		// Undress shows only on a selected row that is either a shop stock or holds a bag item.
		_undressBtn.gameObject.SetActive(selected && (shopData != null || item != null));

		// An unknown costume id gives null, which hides the set-wear button instead of failing on
		// the lookup.
		CostumePrototype proto = Def.costumeDefinition.costumes.ContainsKey(costumeId) ? Def.costumeDefinition.costumes[costumeId] : null;
		// Set wear needs a bag item whose costume has a non-empty setId.
		_allSetWearBtn.gameObject.SetActive(item != null && proto != null && !proto.setId.IsNullOrEmpty());

		if (shopData != null)
		{
			// A design stock is never marked as owned, even when its costume id is in the bag.
			_have.SetActive(!shopData.isDesign && GameData.Items.HaveItemByItemId(costumeId));
			_lock.SetActive(shopData.forceLock);
			_designMark.SetActive(shopData.isDesign);
			_giftMark.SetActive(shopData.forGift);
			_expired.SetActive(false);

			// A stock with no stockInfo or no price hides the whole price area.
			bool hasPrice = shopData.stockInfo != null && shopData.stockInfo.price != null;
			_areaPrice.SetActive(hasPrice);
			if (hasPrice)
			{
				_currency.currency = shopData.stockInfo.price.currency;
				_textPrice.text = ST.GetDigitGroupingNumber(shopData.stockInfo.price.AdjustedPrice);
			}
		}
		else
		{
			_have.SetActive(item != null);
			// A bag row without an item is drawn locked.
			_lock.SetActive(item == null);
			_designMark.SetActive(false);
			_giftMark.SetActive(false);
			_expired.SetActive(item != null && item.IsExpired());
			_areaPrice.SetActive(false);
		}
	}

	public void OnClick()
	{
		OnClickHandler.CallIfNotNull(index);
	}

	public void OnClickUndressBtn()
	{
		OnClickUndress.CallIfNotNull(index);
	}

	public void OnClickAllSetWearBtn()
	{
		OnClickAllSetWear.CallIfNotNull(index);
	}
}
