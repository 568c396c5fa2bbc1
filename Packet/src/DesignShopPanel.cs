/*
 * Runs a costume shop screen on top of the dressing-room base panel, where the player tries
 * costumes on an avatar, by category, and then makes or buys them. Init picks one of three shop
 * kinds and the avatar, the lazy-load hooks record the starting outfit and prepare the dress
 * saver, and category and item clicks dress the avatar and then call UpdateForItemPurchase to
 * refresh the price, currency and count area. OnClickItemPurchase sends the chosen items through
 * CartPanel and a purchase packet, and OnSuccessPurchase shows the rewards, clears those items
 * from the selection and saves the outfit. The needToUpdate flag keeps the design-shop stock list
 * cached until the inventory changes or the panel shows again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/*
 * 공용되는 치장 가게 을 처리하는 Panel의 코드 이다.
*/
public class DesignShopPanel : DressRoomPanelBase
{
	/// <summary>
	/// Activated and initialised in OnLazyLoadDone only when
	/// FashionShowConditionSubPanel.NeedToShow() is true, and hidden otherwise.
	/// </summary>
	public FashionShowConditionSubPanel fashionShowConditionSubPanel;

	[SerializeField]
	private GameObject _shopMoneyObj; // 상점 재화 부분을 관리하는 객체.

	[SerializeField]
	private PrefabLoader _shopMoneyCurrencyIconLoader; // 상점 재화 아이콘 오브젝트.

	[SerializeField]
	private Text _labelShopMoney; // 상점 재화 의 보유양 을 표시하는 라벨 오브젝트이다.

	[SerializeField]
	public Button _purchaseButton; // 구매 버튼의 UI 의 버튼 오브젝트.

	[SerializeField]
	private UIItemIconBase _makingItemIconBase;

	[SerializeField]
	private Text _labelShopKind;

	[SerializeField]
	public Text _itemMakeCost;

	[SerializeField]
	private PrefabLoader _itemMakeCurrencyLoader;

	[SerializeField]
	private GameObject _currencyTipObj;

	[SerializeField]
	private UGUIShowTween _purchaseBtnTween;

	[SerializeField]
	private GameObject _selectedItemCnt;


	/// <summary>
	/// Filled on first read of ShopMoneyCurrencyIcon, which forces the loader to load and then
	/// keeps the component it returns.
	/// </summary>
	private UICurrencyIcon _shopMoneyCurrencyIcon; // 상점 재화 의 현재 Currency 를 나타내는 아이콘.
	private UICurrencyIcon ShopMoneyCurrencyIcon
	{
		get
		{
			if (_shopMoneyCurrencyIcon == null)
			{
				_shopMoneyCurrencyIconLoader.EnsureLoad();
				_shopMoneyCurrencyIcon = _shopMoneyCurrencyIconLoader.GetObject<UICurrencyIcon>();
			}
			return _shopMoneyCurrencyIcon;
		}
	}

	/// <summary>
	/// Filled lazily by ItemMakeCurrency in the same way, from its own loader.
	/// </summary>
	private UICurrencyIcon _itemMakeCurrency;
	private UICurrencyIcon ItemMakeCurrency
	{
		get
		{
			if (_itemMakeCurrency == null)
			{
				_itemMakeCurrencyLoader.EnsureLoad();
				_itemMakeCurrency = _itemMakeCurrencyLoader.GetObject<UICurrencyIcon>();
			}
			return _itemMakeCurrency;
		}
	}


	/// <summary>
	/// Refilled by GatherInitialDress on appear and cleared by Init(LayeredAvatar).
	/// </summary>
	private Dictionary<string, string> initialDressByPart = new Dictionary<string, string>(); // Key = 부위, Value = 아이템 ID

	public Action OnClickGetGiftWithoutSelectHandler; // 안 갖춰져 있는데, 선물 하려고 선택 했을때 의 Callback.

	/// <summary>
	/// Invoked in gift mode when the picked item is neither owned nor below grade 2.
	/// </summary>
	public Action OnClickLockedItemSelectHandler;

	/// <summary>
	/// When set, OnClickStockItem hands the click to this delegate and does nothing else.
	/// </summary>
	public Action<int> OnClickShopItemHooker = null;

	/// <summary>
	/// Maps a category key to its row in items_category. RefreshCategory rebuilds it, and
	/// MarkCategoryListItem reads it with the indexer, which throws for a category that has no row.
	/// </summary>
	private Dictionary<string, int> categoryIndexMap = new Dictionary<string, int>();

	/// <summary>
	/// Initialised on appear, saved when another panel covers this one, and SaveNotApply/Fini are
	/// called when the panel disappears.
	/// </summary>
	private AvatarDressSaver _avatarDressSaver = new AvatarDressSaver();

	/// <summary>
	/// Set by UpdateForItemPurchase. The money-change handlers and the purchase callback read it to
	/// decide whether to refresh the balance.
	/// </summary>
	private StockPrototypeBase selectedProto = null;

	public GA.PathIntoShop curPathIntoShop = GA.PathIntoShop.None;

	public override bool IsLogicalSubPanel()
	{
		return true;
	}

	private ShopType _shopKind;
	/// <summary>
	/// The setter turns gift mode off, sets the shop-name label and relabels both states of the
	/// purchase button: design shop gets the "make" text and the two buying shops get "purchase".
	/// Every case hides the money area, and UpdateCurrency shows it again later for special
	/// currencies.
	/// </summary>
	public ShopType shopType
	{
		get
		{
			return _shopKind;
		}
		set
		{
			GiftMode = false;

			_shopKind = value;
			_labelShopKind.text = ST.GetStockText(shopType.ToString());

			switch (shopType)
			{
				case ShopType.designShop:
					_shopMoneyObj.SetActive(false);
					var enableBtnTextApply = _purchaseButton.transform.Find("Enable/Text").GetComponent<Text>();
					var disableBtnTextApply = _purchaseButton.transform.Find("Disable/Text").GetComponent<Text>();
					var newBtnText = ST.Get("make");
					disableBtnTextApply.text = newBtnText;
					enableBtnTextApply.text = newBtnText;
					break;
				case ShopType.nmShop:
				case ShopType.btShop:
					_shopMoneyObj.SetActive(false);
					var enableBtnTextProd = _purchaseButton.transform.Find("Enable/Text").GetComponent<Text>();
					var disableBtnTextProd = _purchaseButton.transform.Find("Disable/Text").GetComponent<Text>();
					var newBtnTextProd = ST.Get("purchase");
					disableBtnTextProd.text = newBtnTextProd;
					enableBtnTextProd.text = newBtnTextProd;
					break;
			}
		}
	}

	private bool _giftMode = false;
	public bool GiftMode
	{
		get
		{
			return _giftMode;
		}
		set
		{
			if (_giftMode != value)
			{
				_giftMode = value;
			}
		}
	}

	private bool needToUpdate = true;

	private List<StockListItemAdapter> _tmp = new List<StockListItemAdapter>();

	/// <summary>
	/// For the design shop, the list is rebuilt from GameData.Items through IsDisplayable into the
	/// shared _tmp instance. The cache is reused only when needToUpdate is false and _tmp is
	/// non-empty, so an empty result is rebuilt on every read. The other two kinds return
	/// definition lists directly, and any other kind throws.
	/// </summary>
	public override List<StockListItemAdapter> stockList
	{
		get
		{
			switch (shopType)
			{
				case ShopType.designShop:
					if (!needToUpdate && !_tmp.IsNullOrEmpty())
					{
						return _tmp;
					}
					_tmp.Clear();
					for (int i = 0; i < GameData.Items.Count; i++)
					{
						if (!IsDisplayable(GameData.Items[i]))
						{
							continue;
						}
						_tmp.Add(GameData.Items[i]);
					}
					needToUpdate = false;
					return _tmp;
				case ShopType.nmShop:
					return Def.stockDefinition.nStockShopListItemAdapter;
				case ShopType.btShop:
					return Def.stockDefinition.bStockShopListItemAdapter;
				default:
					throw new Exception("undefined shop kind = " + shopType);
			}
		}
	}

	/// <summary>
	/// Yields each definition category, in dictionary enumeration order, that at least one stock
	/// item with a costume entry belongs to. The break stops the inner scan at the first match, so
	/// each category is added at most once.
	/// </summary>
	public override List<CategoryListItemAdapter> categoryList
	{
		get
		{
			List<CategoryListItemAdapter> ret = new List<CategoryListItemAdapter>();
			List<StockListItemAdapter> _stockList = stockList; // 상점 UI 에 준비 되어 있는 옷들 전체이다.

			foreach (KeyValuePair<string, CategoryPrototype> category in Def.costumeDefinition.category)
			{
				foreach (StockListItemAdapter stockItem in _stockList)
				{
					if (Def.costumeDefinition.costumes.ContainsKey(stockItem.GetStockId()))
					{
						CostumePrototype costumeInfo = Def.costumeDefinition.costumes[stockItem.GetStockId()];
						if (costumeInfo.IsEnsureCategory(category.Key))
						{
							ret.Add(category.Value);
							break;
						}
					}
					else
					{
					}
				}
			}

			return ret;
		}
	}

	private string forceSelectCategory;
	private string forceFocusStockIdInList;
	private int initPurchaseCnt = 0;
	/// <summary>
	/// shopType is set first because the base Init and the list builders read it. The forced
	/// category and stock id are kept until RefreshCategory and OnLazyLoadDone use them up.
	/// </summary>
	public void Init(ShopType type, GA.PathIntoShop pathIntoShop, string _forceSelecteCategory = null, string _forceFocusStockId = null, int initPurchaseCnt = 0)
	{
		shopType = type;
		forceSelectCategory = _forceSelecteCategory;
		forceFocusStockIdInList = _forceFocusStockId;
		this.initPurchaseCnt = initPurchaseCnt;
		curPathIntoShop = pathIntoShop;
		ShowPurchaseBtn(false, false);
		Init(AvatarManager.GetGameAvatarButSameCostumeMainAvatar());
	}

	/// <summary>
	/// After the base setup, passes null to UpdateForItemPurchase so the making-icon and count
	/// start hidden.
	/// </summary>
	public override void Init(LayeredAvatar avatar)
	{
		base.Init(avatar);

		initialDressByPart.Clear(); // 초기 만지작 거리기 전에 시작할때 입고 있던 옷의 정보.
		UpdateForItemPurchase(null);
	}

	/// <summary>
	/// Maps each worn costume's type to its di value. If two costumes share a type, the later one
	/// overwrites the earlier.
	/// </summary>
	private void GatherInitialDress()
	{
		var avatarCostumes = this.Avatar.GetCostumeList();
		int index = 0;
		try
		{
			for (int i = 0; i < avatarCostumes.Count; i++)
			{
				index = i;
				initialDressByPart[avatarCostumes[i].type] = avatarCostumes[i].di;
			}
		}
		catch (Exception e)
		{
			throw  e;
		}
	}

	/// <summary>
	/// With no action and the UI hidden, the first back press only shows the UI again. Otherwise
	/// leaving goes through a confirmation. The method returns true in every case, so the press is
	/// consumed even when the dialog is cancelled.
	/// </summary>
	public override bool OnHardwareBack(Action action = null)
	{
		if (action == null)
		{
			if (this.isHideUI)
			{
				OnClickShowUI();

				return true;
			}
		}

		if (GiftMode)
		{
			UI.ShowMessageBoxST("ExitWithoutGiftConfirm", () =>
			{
				base.OnHardwareBack(action);
			});
		}
		else
		{
			CheckUnPurchaseItem(() =>
			{
				base.OnHardwareBack(action);
			});
		}

		return true;
	}

	/// <summary>
	/// Saves the current outfit whenever another panel covers this one.
	/// </summary>
	protected override void OnHideByCover()
	{
		base.OnHideByCover();

		_avatarDressSaver.Save();
	}

	/// <summary>
	/// In the two buying shops, leaving with tried-on items asks for confirmation. On confirm,
	/// input is blocked until the saver's async request finishes, then next runs. Cancel does
	/// nothing, so the panel stays. The design shop, or an empty selection, runs next at once.
	/// </summary>
	private void CheckUnPurchaseItem(System.Action next)
	{
		if (!selectedDressByPart.IsNullOrEmpty() && shopType != ShopType.designShop)
		{
			UI.ShowMessageBoxST("ConfirmUnPurchaseItemDelete"
				, () =>
				{
					UI.BlockInput();
					StartCoroutine(Util.RunIfAsyncRequestDoneCorutine(_avatarDressSaver.Save(), (bool b) =>
					{
						UI.UnblockInput();
						next();
					}));
				}, true
				, () =>
				{
				}
			);
		}
		else
		{
			next();
		}
	}

	#region Event Callback
	/// <summary>
	/// These subscriptions are paired with the removals in OnDestroy, so the account events stop
	/// calling into this panel once it is destroyed.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		_shopMoneyObj.SetActive(false);

		GameData.Account.OnChangeCtMoney += OnChangeCtMoney;
		GameData.Account.OnChangePtMoney += OnChangePtMoney;
		GameData.Account.OnChangeAdMoney += OnChangeAdMoney;
	}

	private void OnDestroy()
	{
		GameData.Account.OnChangeCtMoney -= OnChangeCtMoney;
		GameData.Account.OnChangePtMoney -= OnChangePtMoney;
		GameData.Account.OnChangeAdMoney -= OnChangeAdMoney;
	}

	/// <summary>
	/// Unapplied selections are handed to SaveNotApply only when something was tried on, and Fini
	/// runs every time. needToUpdate forces the next appearance to rebuild the stock list.
	/// </summary>
	protected override void OnDisappearStart()
	{
		base.OnDisappearStart();
		if (!selectedDressByPart.IsNullOrEmpty())
		{
			_avatarDressSaver.SaveNotApply();
		}
		_avatarDressSaver.Fini();
		needToUpdate = true;
	}

	protected override void OnDisappearFinish()
	{
		TutorialManager.Instance.OnPanelEventFired(this, PanelEventType.DisappearFinish);
		_singleAvatarContext.RemoveAvatarAll();
		items.Clear();
		items_category.Clear();
		SoundManager.ChageLobbyBgm();
	}

	protected override void OnUncoverStart(bool fromOpaqueFullScreen)
	{
		TutorialManager.Instance.OnPanelEventFired(this, PanelEventType.UncoverStart);
		needToUpdate = true;
	}

	/// <summary>
	/// The starting outfit is recorded before the base lazy load runs, and the saver is bound to
	/// the same avatar.
	/// </summary>
	protected override IEnumerator InitLazyLoadOnAppear()
	{
		GatherInitialDress(); // 초기 만지작 거리기 전에 시작할때 입고 있던 옷의 정보.
		_avatarDressSaver.Init(this.Avatar);
		return base.InitLazyLoadOnAppear();
	}

	protected override IEnumerator InitLazyLoadOnUncover()
	{
		return base.InitLazyLoadOnUncover();
	}

	/// <summary>
	/// The forced stock id is cleared once it is found, so the auto-click runs a single time. An id
	/// that is not in the current item list stays set.
	/// </summary>
	protected override IEnumerator OnLazyLoadDone()
	{
		yield return base.OnLazyLoadDone();

		if (!StringExtentions.IsNullOrEmpty(forceFocusStockIdInList))
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (((ShopListItemContext.DataPrototype)items[i]).stockId == forceFocusStockIdInList)
				{
					forceFocusStockIdInList = null;
					OnClickStockItem(i);
					// A positive initPurchaseCnt from Init opens the purchase flow right after
					// selecting the item. OnClickItemPurchase then resets it to 0.
					if (initPurchaseCnt > 0)
					{
						OnClickItemPurchase();
					}
					break;
				}
			}
		}

		if (FashionShowConditionSubPanel.NeedToShow())
		{
			fashionShowConditionSubPanel.gameObject.SetActive(true);
			fashionShowConditionSubPanel.Init(this._singleAvatarContext.GetAvatar());
		}
		else
		{
			fashionShowConditionSubPanel.gameObject.SetActive(false);
		}
	}
	#endregion

	/// <summary>
	/// The balance label changes only while the money area is visible and the selected item is
	/// priced in this currency. The two handlers below follow the same rule for their currencies.
	/// </summary>
	private void OnChangeCtMoney()
	{
		if (_shopMoneyObj.activeInHierarchy && selectedProto != null && selectedProto.price.currency == Currency.ctMoney)
		{
			_labelShopMoney.text = string.Format(ST.Get("format_digitGrouping"), GameData.Account.GetAmtByCurrency(Currency.ctMoney));
		}
	}

	private void OnChangePtMoney()
	{
		if (_shopMoneyObj.activeInHierarchy && selectedProto != null && selectedProto.price.currency == Currency.ptMoney)
		{
			_labelShopMoney.text = string.Format(ST.Get("format_digitGrouping"), GameData.Account.GetAmtByCurrency(Currency.ptMoney));
		}
	}

	private void OnChangeAdMoney(int org, int now)
	{
		if (_shopMoneyObj.activeInHierarchy && selectedProto != null && selectedProto.price.currency == Currency.adMoney)
		{
			_labelShopMoney.text = string.Format(ST.Get("format_digitGrouping"), GameData.Account.GetAmtByCurrency(Currency.adMoney));
		}
	}

	protected override void OnChangeItemInventory()
	{
		needToUpdate = true;
	}

	/// <summary>
	/// An item is shown only if it is not expired, has an entry in both the stock list and the
	/// costume definitions, and passes IsSameGender.
	/// </summary>
	private bool IsDisplayable(StockListItemAdapter adapter)
	{
		return !adapter.IsExpired() && Def.stockDefinition.mStockList.ContainsKey(adapter.GetStockId())
			&& Def.costumeDefinition.costumes.ContainsKey(adapter.GetStockId()) && adapter.IsSameGender();
	}

	/// <summary>
	/// Rebuilds the category rows while keeping the "has selected costume" marks by category name.
	/// The selection is chosen in this order: a forced category, then the first row when nothing is
	/// selected, then the row matching the current selection. focusIdx stays 0 if the current
	/// category no longer exists, so row 0 becomes selected. For example, with "top" selected at
	/// row 3, focusIdx becomes 3 and the grid centres on it.
	/// </summary>
	protected override void RefreshCategory()
	{
		List<string> beforeMarkedCategories = new List<string>();
		for (int i = 0; i < items_category.Count; i++)
		{
			CategoryListItemContext.DataPrototype item = (CategoryListItemContext.DataPrototype)items_category[i];
			if (item.hasSelectedCostume)
			{
				beforeMarkedCategories.Add(item.category);
			}
		}

		categoryIndexMap.Clear();
		items_category.Clear();
		int focusIdx = 0;
		foreach (var category in categoryList)
		{
			var key = category.GetCategory();
			items_category.Add(new CategoryListItemContext.DataPrototype(key, beforeMarkedCategories.Contains(key), key == selectedCategory, GameData.Character.gender));
			if (((CategoryListItemContext.DataPrototype)items_category[items_category.Count-1]).isSelect)
			{
				focusIdx = items_category.Count - 1;
			}
			categoryIndexMap[key] = items_category.Count - 1;
		}

		if (!forceSelectCategory.IsNullOrEmpty())
		{
			// The forced category is taken even if no row matches. In that case no row is centred.
			_selectedCategory = forceSelectCategory;
			for (int i = 0; i < items_category.Count; i++)
			{
				if (((CategoryListItemContext.DataPrototype)items_category[i]).category == _selectedCategory)
				{
					itemsCategoryGrid.SetCenterItemByIndex(i);
					break;
				}
			}
		}
		else if (selectedCategory.IsNullOrEmpty())
		{
			CategoryListItemContext.DataPrototype item = (CategoryListItemContext.DataPrototype)items_category[0];
			item.isSelect = true;
			// The changed entry is assigned back at index 0 so the list holds the selected state.
			items_category[0] = item;
			_selectedCategory = item.category;
			itemsCategoryGrid.SetCenterItemByIndex(0);
		}
		else
		{
			_selectedCategory = ((CategoryListItemContext.DataPrototype)items_category[focusIdx]).category;
			itemsCategoryGrid.SetCenterItemByIndex(focusIdx);
		}
		// The forced category is used once and then dropped, so later refreshes follow the normal
		// selection rules.
		forceSelectCategory = null;

		_itemMakeCost.text = "0";
	}

	/// <summary>
	/// After the base refresh, the purchase area shows the item tried on in the current category,
	/// or the fallback rules of UpdateForItemPurchase when there is none.
	/// </summary>
	protected override void RefreshUI(string category = null, string itemId = null, bool force = false)
	{
		base.RefreshUI(category, itemId, force);

		if (selectedDressByPart.ContainsKey(selectedCategory))
		{
			UpdateForItemPurchase(selectedDressByPart[selectedCategory], true);
		}
		else
		{
			UpdateForItemPurchase(null, true);
		}
	}

	/// <summary>
	/// A click on the category that is already selected is ignored unless force is set. The base
	/// call is made without force.
	/// </summary>
	public override void OnClickCategory(int index, bool force = false)
	{
		var desiredCategory = ((CategoryListItemContext.DataPrototype)items_category[index]).category;
		if (selectedCategory == desiredCategory && !force)
		{
			return;
		}
		base.OnClickCategory(index);

		if (selectedDressByPart.ContainsKey(selectedCategory))
		{
			UpdateForItemPurchase(selectedDressByPart[selectedCategory]);
		}
		else
		{
			UpdateForItemPurchase(null);
		}
	}

	/// <summary>
	/// The category's selection is removed first so that item can be picked freshly. If the
	/// category is already selected, OnClickCategory returns early and only the item click takes
	/// effect.
	/// </summary>
	public void SetCategoryAndFocusStockIdDirect(string category, string stockId)
	{
		selectedDressByPart.Remove(category);
		for (int i = 0; i < items_category.Count; i++)
		{
			CategoryListItemContext.DataPrototype item = (CategoryListItemContext.DataPrototype)items_category[i];
			if (item.category == category)
			{
				OnClickCategory(i);
				break;
			}
		}

		for (int i = 0; i < items.Count; i++)
		{
			ShopListItemContext.DataPrototype item = (ShopListItemContext.DataPrototype)items[i];
			if (item.stockId == stockId)
			{
				OnClickStockItem(i);
				break;
			}
		}
	}

	/// <summary>
	/// Rebuilds the avatar from _curAvatarCostumeInfos under keys "default_0", "default_1" and so
	/// on, applies it, then recomputes the selection and clears every item highlight.
	/// </summary>
	public void OnClickReset()
	{
		var myAvatar = _singleAvatarContext.GetAvatar();
		myAvatar.ResetCostume();
		for (int i = 0; i < _curAvatarCostumeInfos.Count; i++)
		{
			myAvatar.SetCostume("default_" + i, _curAvatarCostumeInfos[i]);
		}
		myAvatar.Apply();

		UpdateSelectedDressList();
		UnSelectAllItems();
	}

	/// <summary>
	/// Tutorial version of an item click. It dresses the item and highlights only that row. For an
	/// unowned item of grade 2 or higher, it blocks input, focuses the avatar area and shows a
	/// message, then undresses the item when the message closes.
	/// </summary>
	public void OnClickShopItemHookerByTuto8(int index)
	{
		var data = ((ShopListItemContext.DataPrototype)items[index]);
		var stockId = data.stockId;

		DressItem(stockId);
		UpdateSelectedDressList();
		UnSelectAllItems();

		items[index] = new ShopListItemContext.DataPrototype()
		{
			isSelect = true,
			stockId = stockId,
			stockInfo = data.stockInfo,
			forGift = GiftMode,
			forceLock = data.forceLock,
			isDesign = shopType == ShopType.designShop
		};
		itemsGrid.SetCenterItemByIndex(index, 0.01f);

		if (!GameData.Items.HaveItemByItemId(stockId) && Def.costumeDefinition.costumes[stockId].grade >= 2)
		{
			TutorialManager.Instance.BlockInput();

			var avatarAreaRect = transform.Find("AvatarAreaRectForTutorial") as RectTransform;
			TutorialManager.Instance.EnableFocusMask(UIUtil.GetBoundOf(new RectTransform[] { avatarAreaRect }), false);
			TutorialManager.Instance.ShowMessage(ST.Get("tooRichForGiftMsg"), new Vector3(0f, -600f, 0f), () =>
			{
				TutorialManager.Instance.UnblockInput();
				TutorialManager.Instance.DisableFocusMask();
				OnClickUndress(index);
			}, null);
		}
	}

	/// <summary>
	/// In gift mode the avatar is reset to its base costumes before dressing, so only the picked
	/// item is worn. In normal mode other tried-on items stay, and only rows whose stock id has
	/// left selectedDressList lose their highlight.
	/// </summary>
	public override void OnClickStockItem(int index)
	{
		if (OnClickShopItemHooker != null)
		{
			OnClickShopItemHooker(index);
			return;
		}

		var data = ((ShopListItemContext.DataPrototype)items[index]);
		var stockId = data.stockId;
		if (GiftMode)
		{
			{
				var avatar = _singleAvatarContext.GetAvatar();
				avatar.ResetCostume();
				for (int i = 0; i < _curAvatarCostumeInfos.Count; i++)
				{
					avatar.SetCostume("default_" + i, _curAvatarCostumeInfos[i]);
				}

				DressItem(stockId);
				UpdateSelectedDressList();
				UnSelectAllItems();

				items[index] = new ShopListItemContext.DataPrototype()
				{
					isSelect = true,
					stockId = stockId,
					stockInfo = data.stockInfo,
					forGift = GiftMode,
					forceLock = data.forceLock,
					isDesign = shopType == ShopType.designShop
				};
				itemsGrid.SetCenterItemByIndex(index, 0.01f);

				if (!GameData.Items.HaveItemByItemId(stockId) && Def.costumeDefinition.costumes[stockId].grade >= 2)
				{
					if (OnClickLockedItemSelectHandler != null)
					{
						OnClickLockedItemSelectHandler();
					}

					// Disables the purchase button component and hides the count for an item that
					// cannot be given.
					this._purchaseButton.enabled = false;
					this._selectedItemCnt.SetActive(false);
				}
			}
		}
		else
		{
			DressItem(stockId);
			for (int i = 0; i < items.Count; i++)
			{
				ShopListItemContext.DataPrototype item = (ShopListItemContext.DataPrototype)items[i];
				if (item.isSelect && !selectedDressList.Contains(item.stockId))
				{
					items[i] = new ShopListItemContext.DataPrototype()
					{
						isSelect = false,
						stockId = item.stockId,
						stockInfo = item.stockInfo,
						forGift = GiftMode,
						forceLock = item.forceLock,
						isDesign = shopType == ShopType.designShop
					};
				}
			}
			items[index] = new ShopListItemContext.DataPrototype()
			{
				isSelect = true,
				stockId = stockId,
				stockInfo = data.stockInfo,
				forGift = GiftMode,
				forceLock = data.forceLock,
				isDesign = shopType == ShopType.designShop
			};
			itemsGrid.SetCenterItemByIndex(index, 0.01f);

			UpdateForItemPurchase(stockId);

			// Only normal stock entries carry an unlock level. A level above the account's level
			// shows a notice but still lets the item be tried on.
			var costume = Def.stockDefinition.GetStockInfo(stockId);
			if (costume is NormalStockPrototype)
			{
				var normal = costume as NormalStockPrototype;
				if (normal.unlockLev > GameData.Account.GetLev())
				{
					OverlayIconManager.Instance.ShowSimpleNotice(string.Format(ST.Get("notiLevelLimitCostume"), normal.unlockLev));
				}
			}
		}
	}

	/// <summary>
	/// In the buying shops, a null id falls back to the last item in selectedDressList, so the cart
	/// price stays visible. For example, with ["a","b"] selected and null passed, it shows "b" with
	/// a count of 2. The design shop shows nothing for null.
	/// </summary>
	private void UpdateForItemPurchase(string itemId, bool forceImmediate = false)
	{
		var isItemIdNull = itemId.IsNullOrEmpty();

		if (shopType != ShopType.designShop && isItemIdNull && !selectedDressList.IsNullOrEmpty())
		{
			itemId = selectedDressList[selectedDressList.Count - 1];
			isItemIdNull = false;
		}

		_makingItemIconBase.gameObject.SetActive(!isItemIdNull); // 값이 들어있으면 보이게.
		ShowPurchaseBtn(!isItemIdNull);

		selectedProto = null;
		if (isItemIdNull)
		{
			_selectedItemCnt.SetActive(false);
		}
		else
		{
			selectedProto = Def.GetStockInfo(itemId);

			_makingItemIconBase.Set(itemId);

			// The adjusted price is cast to int for display, which drops any fraction.
			int price = (int)selectedProto.price.AdjustedPrice;
			Currency currency = selectedProto.price.currency;
			_itemMakeCost.text = string.Format(ST.Get("format_digitGrouping"), price);
			ItemMakeCurrency.currency = currency;
			UpdateCurrency(selectedProto.price);

			if (shopType != ShopType.designShop)
			{
				_selectedItemCnt.SetActive(true);
				_selectedItemCnt.GetComponentInChildren<Text>().text = selectedDressList.Count.ToString();
			}
			else
			{
				_selectedItemCnt.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Takes the item off the avatar, clears the category mark and purchase area, tells the saver
	/// to undress that category, and rebuilds the row unselected.
	/// </summary>
	public override void OnClickUndress(int index)
	{
		var item = ((ShopListItemContext.DataPrototype)items[index]);
		UndressItem(item.stockId, true);

		MarkCategoryListItem(selectedCategory, false);
		UpdateForItemPurchase(null, false);

		_avatarDressSaver.Undress(selectedCategory);

		items[index] = new ShopListItemContext.DataPrototype()
		{
			stockId = item.stockId,
			isSelect = false,
			stockInfo = item.stockInfo,
			forGift = GiftMode,
			forceLock = item.forceLock,
			isDesign = shopType == ShopType.designShop
		};
	}

	/// <summary>
	/// Builds rows for the selected category from stockList, keeping matching gender and any search
	/// option, and marks rows that are already tried on. A search with no results shows a notice.
	/// The rows are sorted with StockCompare, and the grid centres on the last selected row, but
	/// only when resetPos is set and there are more than two rows.
	/// </summary>
	protected override void RefreshItemList(bool resetPos = true)
	{
		base.RefreshItemList(resetPos);

		var itemsTo = new List<ShopListItemContext.DataPrototype>();

		foreach (var stockItem in stockList)
		{
			StockPrototypeBase stockInfo = Def.GetStockInfo(stockItem.GetStockId());

			if (Def.costumeDefinition.costumes.ContainsKey(stockItem.GetStockId()))
			{
				var costumeInfo = Def.costumeDefinition.costumes[stockItem.GetStockId()];
				if (costumeInfo.gender == GameData.Character.gender && costumeInfo.IsEnsureCategory(selectedCategory))
				{
					if (searchOption == null || searchOption.IsSatisfiedOption(stockItem.GetStockId()))
					{
						bool isSelected = AlreadySetCostume(stockItem.GetStockId());
						itemsTo.Add(new ShopListItemContext.DataPrototype()
						{
							stockId = stockItem.GetStockId(),
							isSelect = isSelected,
							stockInfo = stockInfo,
							forGift = GiftMode,
							isDesign = shopType == ShopType.designShop
						});
					}
				}
			}
		}

		if (searchOption != null && itemsTo.IsNullOrEmpty())
		{
			OverlayIconManager.Instance.ShowSimpleNotice(ST.Get("emptySatisfiedSearchOption"));
		}

		itemsTo.Sort(new StockCompare());

		items.Clear();

		if (itemsTo.IsNullOrEmpty())
		{
			return;
		}

		int focusIdx = 0;
		for (int i = 0; i < itemsTo.Count; i++)
		{
			if (itemsTo[i].isSelect)
			{
				focusIdx = i;
			}
			items.Add(itemsTo[i]);
		}

		if (resetPos && items.Count > 2)
		{
			itemsGrid.SetCenterItemByIndex(focusIdx, 0.01f);
		}
	}

	private bool AlreadySetCostume(string stockId)
	{
		return selectedDressList.Contains(stockId);
	}

	/// <summary>
	/// Drops entries the avatar no longer wears, then rebuilds selectedDressByPart by stock
	/// category, where a later entry for the same category overwrites an earlier one. Category
	/// marks are rewritten only where they differ, and the purchase button is enabled when at least
	/// one part is selected.
	/// </summary>
	protected override void UpdateSelectedDressList()
	{
		var avatar = _singleAvatarContext.GetAvatar();
		if (avatar == null)
		{
			return;
		}

		List<string> toRemove = new List<string>();

		var cosumeNameList = avatar.GetCostumeNameList();

		for (int i = 0; i < selectedDressList.Count; i++)
		{
			if (!cosumeNameList.Contains(selectedDressList[i]))
			{
				toRemove.Add(selectedDressList[i]);
			}
		}
		for (int i = 0; i < toRemove.Count; i++)
		{
			selectedDressList.Remove(toRemove[i]);
		}

		selectedDressByPart.Clear();
		for (int i = 0; i < selectedDressList.Count; i++)
		{
			StockPrototypeBase stockInfo = Def.GetStockInfo(selectedDressList[i]);
			selectedDressByPart[stockInfo.category] = selectedDressList[i];
		}

		for (int i = 0; i < items_category.Count; i++)
		{
			CategoryListItemContext.DataPrototype item = (CategoryListItemContext.DataPrototype)items_category[i];
			if (item.hasSelectedCostume != selectedDressByPart.ContainsKey(item.category))
			{
				MarkCategoryListItem(item.category, selectedDressByPart.ContainsKey(item.category));
			}
		}

		var isCostumeDressedExceptBase = selectedDressByPart.Count > 0;
		ShowPurchaseBtn(isCostumeDressedExceptBase);
	}

	/// <summary>
	/// Only the button's interactable flag changes.
	/// </summary>
	private void ShowPurchaseBtn(bool isShow, bool anim = true)
	{
		_purchaseButton.interactable = isShow;
	}

	private void MarkCategoryListItem(string category, bool hasSelectedCostume)
	{
		int index = categoryIndexMap[category];
		// The range check skips rows whose index no longer fits the current category list.
		if (index < 0 || index > items_category.Count - 1)
		{
			return;
		}
		CategoryListItemContext.DataPrototype item = (CategoryListItemContext.DataPrototype)items_category[index];
		items_category[index] = new CategoryListItemContext.DataPrototype(item.category, hasSelectedCostume, item.isSelect, GameData.Character.gender);
	}

	/// <summary>
	/// Rebuilds every row with isSelect false, keeping its other fields and the current gift and
	/// design flags.
	/// </summary>
	private void UnSelectAllItems()
	{
		for (int i = 0; i < items.Count; i++)
		{
			ShopListItemContext.DataPrototype item = (ShopListItemContext.DataPrototype)items[i];
			items[i] = new ShopListItemContext.DataPrototype()
			{
				stockId = item.stockId,
				isSelect = false,
				stockInfo = item.stockInfo,
				forGift = GiftMode,
				forceLock = item.forceLock,
				isDesign = shopType == ShopType.designShop
			};
		}
	}

	/// <summary>
	/// In gift mode the player must confirm, and then the panel goes back. Otherwise, after the
	/// unpurchased-item check, the first matching special bag panel found in the panel stack is
	/// reopened with the old panel's parameters. If none is found, MyBagPanel opens with the main
	/// avatar, which is retained in the second callback.
	/// </summary>
	public void OnClickMyBag()
	{
		LayeredAvatar avatar = null;

		if (GiftMode)
		{
			UI.ShowMessageBoxST("ExitWithoutGiftConfirm", () =>
			{
				base.OnHardwareBack();
			});
		}
		else
		{
			CheckUnPurchaseItem(() =>
			{
				var panelContexts = UI.GetAllPanelContextsInStack();
				for (int i = 0; i < panelContexts.Count; i++)
				{
					var context = panelContexts[i];
					if (context is ContestMyBagPanel)
					{
						UI.Appear<ContestMyBagPanel>(panel => { panel.Init(AvatarManager.GameAvatar); });
						return;
					}
					if (context is FashionShowMyBagPanel)
					{
						var oldPanel = UI.GetPanelInStack<FashionShowMyBagPanel>() as FashionShowMyBagPanel;
						UI.Appear<FashionShowMyBagPanel>(panel => { panel.Init(oldPanel.stage, oldPanel.chapterIdx, oldPanel.npcIdx, oldPanel.stageNum); });
						return;
					}
					if (context is AuditionMyBagPanel)
					{
						var oldPanel = UI.GetPanelInStack<AuditionMyBagPanel>() as AuditionMyBagPanel;
						UI.Appear<AuditionMyBagPanel>(panel => { panel.Init(oldPanel.adId); });
						return;
					}
					if (context is CoupleFashionShowEventMyBagPanel)
					{
						var oldPanel = UI.GetPanelInStack<CoupleFashionShowEventMyBagPanel>() as CoupleFashionShowEventMyBagPanel;
						UI.Appear<CoupleFashionShowEventMyBagPanel>(panel => { panel.Init(oldPanel.tc); });
						return;
					}
				}

				avatar = AvatarManager.MainAvatar;
				UI.Appear<MyBagPanel>(panel =>
				{
					panel.Init(avatar);
				}, panel =>
				{
					AvatarManager.RetainAvatar(avatar);
				});
			});
		}
	}

	/// <summary>
	/// Plain money and gem hide both the balance and the tip. The three special currencies show the
	/// balance and show a tip when the adjusted price exceeds it, with the tip text key built from
	/// the currency name. Any other currency throws.
	/// </summary>
	private void UpdateCurrency(PricePrototype price)
	{
		switch (price.currency)
		{
			case Currency.money:
			case Currency.gem:
				_shopMoneyObj.SetActive(false);
				_currencyTipObj.SetActive(false);
				break;
			case Currency.ctMoney:
			case Currency.ptMoney:
			case Currency.adMoney:
				_shopMoneyObj.SetActive(true);
				ShopMoneyCurrencyIcon.currency = price.currency;
				_labelShopMoney.text = string.Format(ST.Get("format_digitGrouping"), GameData.Account.GetAmtByCurrency(price.currency));
				if (price.AdjustedPrice > GameData.Account.GetAmtByCurrency(price.currency))
				{
					_currencyTipObj.SetActive(true);
					_currencyTipObj.transform.Find("Elly/text").GetComponent<Text>().text = ST.Get("currencyTip_" + price.currency);
				}
				else
				{
					_currencyTipObj.SetActive(false);
				}
				break;
			default:
				throw new Exception("undefined currency! = " + price.currency);
		}
	}

	/// <summary>
	/// Nothing selected shows a notice. Otherwise every selected id goes into a map for CartPanel,
	/// where Add throws on a duplicate id. After the cart closes, the chosen ids are sent, flagged
	/// free only when exactly one id equals the tutorial's free stock id. Items the cart removed
	/// are taken off right away, without waiting for the send to finish.
	/// </summary>
	public void OnClickItemPurchase()
	{
		if (selectedDressList.IsNullOrEmpty())
		{
			OverlayIconManager.Instance.ShowSimpleNotice(ST.Get("noPurchaseCostumes"));
			return;
		}
		var stockMap = new Dictionary<string, StockPrototypeBase>();
		for (int i = 0; i < selectedDressList.Count; i++)
		{
			stockMap.Add(selectedDressList[i], Def.stockDefinition.GetStockInfo(selectedDressList[i]));
		}

		UI.Appear<CartPanel>(panel =>
		{
			panel.Init(stockMap);
		}, panel =>
		{
			if (!panel.purchaseItemIds.IsNullOrEmpty())
			{
				new Packet.ItemPurchase(panel.purchaseItemIds
					, panel.purchaseItemIds.Count == 1 && TutorialManager.Instance.freePurchaseStockId == panel.purchaseItemIds[0])
				.Send(r =>
				   {
					   if (selectedProto != null)
					   {
						   UpdateCurrency(selectedProto.price);
					   }
					   OnSuccessPurchase(r.rewards);

					   // Reports one MakeClothes event per reward that has a costume entry, tagged
					   // with the path used to enter the shop.
					   for (int i = 0; i < r.rewards.Count; i++)
					   {
						   var stockId = r.rewards[i].GetCostumeId();

						   if (Def.costumeDefinition.costumes.ContainsKey(stockId))
						   {
							   PhoneInterface.analyzerProvider.MakeClothes(Def.costumeDefinition.costumes[stockId].type, curPathIntoShop);
						   }
					   }
				   });
			}

			for (int i = 0; i < panel.removedItemIds.Count; i++)
			{
				if (!Def.costumeDefinition.costumes.ContainsKey(panel.removedItemIds[i]))
				{
					continue;
				}
				var costumeInfo = Def.costumeDefinition.costumes[panel.removedItemIds[i]];
				UndressItem(panel.removedItemIds[i], true);

				MarkCategoryListItem(costumeInfo.type, false);

				_avatarDressSaver.Undress(costumeInfo.type);
				
				for (int j = 0; j < items.Count; j++)
				{
					var cur = ((ShopListItemContext.DataPrototype)items[j]);
					if (cur.stockId == panel.removedItemIds[i])
					{
						cur.isSelect = false;
						items[j] = cur;
						break;
					}
				}
			}

			if (selectedDressByPart.ContainsKey(selectedCategory))
			{
				UpdateForItemPurchase(selectedDressByPart[selectedCategory]);
			}
			else
			{
				UpdateForItemPurchase(null);
			}
		});

		// Reset right after the cart opens, so the automatic purchase from OnLazyLoadDone happens
		// once.
		initPurchaseCnt = 0;
	}

	/// <summary>
	/// Without a selected item in the current category, shows a message whose key ends with the
	/// shop type name. Otherwise it opens the panel that earns the item's currency, and plain money
	/// or gem does nothing.
	/// </summary>
	public void OnClickGetSpecialMoney()
	{
		if (!selectedDressByPart.ContainsKey(selectedCategory))
		{
			UI.ShowMessageBoxST("PleaseSelectItem" + shopType);
			return;
		}
		var currentPart = selectedDressByPart[selectedCategory];
		if (currentPart.IsNullOrEmpty())
		{
			UI.ShowMessageBoxST("PleaseSelectItem" + shopType);
			return;
		}
		var currentItem = Def.stockDefinition.GetStockInfo(currentPart);
		if (currentItem.price.currency == Currency.ctMoney)
		{
			UI.Appear<ContestMainPanel>();
		}
		else if (currentItem.price.currency == Currency.ptMoney)
		{
			UI.Appear<PictorialMainPanel>();
		}
		else if (currentItem.price.currency == Currency.adMoney)
		{
			UI.Appear<AuditionMainPanel>();
		}
	}

	/// <summary>
	/// Clears any search, then shows the rewards. When that panel closes, each bought item leaves
	/// the selection and its category mark and highlight are cleared. Pieces still worn are
	/// collected and passed to the saver, and purchases are reported to the fashion-show condition
	/// panel when it applies.
	/// </summary>
	private void OnSuccessPurchase(List<CReward> rewards)
	{
		if (searchOption != null)
		{
			OnClickSearchReset();
		}

		UI.Appear<SimpleRewardGetPanel>(panel =>
		{
			panel.Init(rewards, GetRewardFromType(shopType)
				, true);
		}, panel =>
		{
			List<CostumeInfo> needUnequip = new List<CostumeInfo>();
			for (int i = 0; i < rewards.Count; i++)
			{
				var costumeInfo = rewards[i].item.GetCostumePrototype();
				selectedDressByPart.Remove(costumeInfo.type);
				selectedDressList.Remove(rewards[i].item.itemId);

				MarkCategoryListItem(costumeInfo.type, false);

				var dressRoomPiece = _singleAvatarContext.GetAvatar().GetCostumeByItemId(rewards[i].item.itemId);
				if (dressRoomPiece != null)
				{
					needUnequip.Add(dressRoomPiece);
				}

				for (int j = 0; j < items.Count; j++)
				{
					var cur = ((ShopListItemContext.DataPrototype)items[j]);
					if (cur.stockId == rewards[i].item.itemId)
					{
						cur.isSelect = false;
						items[j] = cur;
						break;
					}
				}
				
				if (FashionShowConditionSubPanel.NeedToShow())
				{
					FashionShowConditionSubPanel.AddPurchasedItem(costumeInfo.type, rewards[i].item.itemId);
				}
			}

			if (selectedDressByPart.ContainsKey(selectedCategory))
			{
				UpdateForItemPurchase(selectedDressByPart[selectedCategory]);
			}
			else
			{
				UpdateForItemPurchase(null);
			}

			StartCoroutine(_avatarDressSaver.Save(needUnequip));
		});
	}

	/// <summary>
	/// Design-shop rewards are tagged as made, and both buying shops as bought.
	/// </summary>
	private RewardFromType GetRewardFromType(ShopType shopType)
	{
		if (shopType == ShopType.designShop)
		{
			return RewardFromType.Make;
		}
		else
		{
			return RewardFromType.Shop;
		}
	}


	/// <summary>
	/// Shows or hides every avatar in the single-avatar context.
	/// </summary>
	public override void SetAvatarVisible(bool isVisible)
	{
		_singleAvatarContext.SetAllAvatarVisible(isVisible);
	}

	public override void OnClickAllSetWear(int index)
	{
	}

	/// <summary>
	/// Sorts unowned items before owned ones. Among face and skinColor items it puts higher grade
	/// first. Then, when x is a normal stock entry, it puts lower unlock level first, then lower
	/// costume lev, and finally orders by costume name text.
	/// </summary>
	public class StockCompare : IComparer<ShopListItemContext.DataPrototype>
	{
		public int Compare(ShopListItemContext.DataPrototype x, ShopListItemContext.DataPrototype y)
		{
			CostumePrototype protoX = Def.costumeDefinition.costumes[x.stockId];
			CostumePrototype protoY = Def.costumeDefinition.costumes[y.stockId];

			{
				if (GameData.Items.HaveItemByItemId(x.stockId) && !GameData.Items.HaveItemByItemId(y.stockId))
				{
					return 1;
				}
				else if (!GameData.Items.HaveItemByItemId(x.stockId) && GameData.Items.HaveItemByItemId(y.stockId))
				{
					return -1;
				}
			}

			if (protoX.type == "face" || protoX.type == "skinColor")
			{
				if (protoY.type == "face" || protoY.type == "skinColor")
				{
					if (protoX.grade > protoY.grade)
					{
						return -1;
					}
					else if (protoX.grade < protoY.grade)
					{
						return 1;
					}
				}
			}

			if (x.stockInfo is NormalStockPrototype)
			{
				var normalX = x.stockInfo as NormalStockPrototype;
				var normalY = y.stockInfo as NormalStockPrototype;

				if (normalX.unlockLev > normalY.unlockLev)
				{
					return 1;
				}
				else if (normalX.unlockLev < normalY.unlockLev)
				{
					return -1;
				}
			}

			if (protoX.lev > protoY.lev)
			{
				return 1;
			}
			else if (protoX.lev < protoY.lev)
			{
				return -1;
			}

			string xName = ST.GetCostumeName(x.stockId);
			string yName = ST.GetCostumeName(y.stockId);
			return xName.CompareTo(yName);
		}
	}
}
