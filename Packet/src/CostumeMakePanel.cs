/*
 * Lets the player pick an owned design from a category-filtered list and make its costume from
 * design sources, materials and a price. Init gathers the categories and picks the first one.
 * Setting selectedCategory rebuilds the design list through RefreshItemList. Choosing a design
 * sets stockId and calls UpdateUI, which rebuilds the target, sources, materials, price and
 * ownership mark from stockId and stockDef. OnClickMake checks the costs against the same
 * stockDef, sends the make request and shows the rewards. When that reward panel closes, UpdateUI
 * runs again.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Packet;

public class CostumeMakePanel : PanelContext {

    /// <summary>
    /// Holds the single reward entry for the costume that will be made. It is filled only when a
    /// valid stockId is set.
    /// </summary>
    [SerializeField] ListItemSource _targetCostume;
    [SerializeField] Text _targetCostumeName;
    [SerializeField] UIStageStars _targetCostumeGrade;
    [SerializeField] ListItemSource _designsourceItems;
    /// <summary>
    /// Lists each material and the quantity needed, taken from the making definition.
    /// UpdateDesignSourceAndMaterial fills it.
    /// </summary>
    [SerializeField] public ListItemSource _materialItems;
    [SerializeField] GameObject _makeBtnObj;
    [SerializeField] public Text _labelPrice;
    [SerializeField] PrefabLoader _currencyLoader;
	/// <summary>
	/// The sliding design list. OnClickShowDesignList moves it to y 0 and OnClickHideDesignList
	/// moves it to y -902.
	/// </summary>
	[SerializeField] protected RectTransform _designListTr;
	[SerializeField] protected GameObject _showDesignListBtnObj;
	[SerializeField] protected GameObject _hideDesignListBtnObj;
    /// <summary>
    /// Holds the category tabs. The entry at index 0 is created already selected.
    /// </summary>
    [SerializeField] protected ListItemSource items_category;
    /// <summary>
    /// Holds the design stocks of the selected category, in the order set by
    /// DesignShopPanel.StockCompare.
    /// </summary>
    [SerializeField] protected ListItemSource items;

    [SerializeField] GameObject _shopMoneyObj;
    [SerializeField] PrefabLoader _shopMoneyCurrencyIconLoader;
    [SerializeField] Text _labelShopMoney;
    /// <summary>
    /// Ownership mark, shown when the target costume is already held in any of three places.
    /// </summary>
    [SerializeField] GameObject _haveCheckTarget;
    
    private UICurrencyIcon _uiCurrency;
    /// <summary>
    /// Loads the currency icon on first access and keeps it, so later reads reuse the same
    /// component.
    /// </summary>
    private UICurrencyIcon UICurrency {
        get {
            if (_uiCurrency == null) {
                _currencyLoader.EnsureLoad();
                _uiCurrency = _currencyLoader.GetObject<UICurrencyIcon>();
            }
            return _uiCurrency;
        }
    }
    
    private UICurrencyIcon _shopMoneyCurrencyIcon;
    private UICurrencyIcon ShopMoneyCurrencyIcon {
        get {
            if (_shopMoneyCurrencyIcon == null) {
                _shopMoneyCurrencyIconLoader.EnsureLoad();
                _shopMoneyCurrencyIcon = _shopMoneyCurrencyIconLoader.GetObject<UICurrencyIcon>();
            }
            return _shopMoneyCurrencyIcon;
        }
    }

    string _selectedCategory;
    /// <summary>
    /// Assigning this always rebuilds the design list, even when the value does not change.
    /// </summary>
    private string selectedCategory {
        get { return _selectedCategory; }
        set {
            _selectedCategory = value;
            RefreshItemList();
        }
    }

    /// <summary>
    /// Id of the design being viewed. Init sets it, OnClickStock sets it, and both UpdateUI and
    /// OnClickMake read it.
    /// </summary>
    string stockId;
    /// <summary>
    /// Stock definition for stockId. UpdateUI resets it to null and sets it again only when the
    /// target can be shown.
    /// </summary>
    StockPrototypeBase stockDef;

    #region view context
    public GA.PathIntoShop curPathIntoShop = GA.PathIntoShop.None;
    /// <summary>
    /// Wires each list source to its item context type. The category and stock items also route
    /// their clicks back to OnClickCategory and OnClickStock.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        this._targetCostume.Binder = delegate (int index, ListItemContext gameObject, object dataObject)
        {
            var listItemContext = gameObject as RewardListItemContext;
            listItemContext.data = (RewardListItemContext.DataPrototype)dataObject;
        };
        this._designsourceItems.Binder = delegate (int index, ListItemContext gameObject, object dataObject)
        {
            var listItemContext = gameObject as RecommendListItemContext;
            listItemContext.data = (CostumeListItemContext.DataPrototype)dataObject;
        };
        this._materialItems.Binder = delegate (int index, ListItemContext gameObject, object dataObject)
        {
            var listItemContext = gameObject as MaterialNeedListItemContext;
            listItemContext.data = (MaterialNeedListItemContext.DataPrototype)dataObject;
        };
		items_category.Binder = delegate(int index, ListItemContext gameObject, object dataObject) {
			var listItemContext = gameObject as CategoryListItemContext;
			listItemContext.data = (CategoryListItemContext.DataPrototype)dataObject;
			listItemContext.index = index;
            listItemContext.OnClickHandler = OnClickCategory;
		};
		items.Binder = delegate(int index, ListItemContext gameObject, object dataObject) {
			var listItemContext = gameObject as DressRoomStockListItemContext;
			listItemContext.data = (StockListItemUIAdapter)dataObject;
			listItemContext.index = index;
            listItemContext.OnClickHandler = OnClickStock;
		};
    }

    public override bool IsLogicalSubPanel()
    {
        return true;
    }

    /// <summary>
    /// When the panel is uncovered, for example after the reward panel closes, the source and
    /// material lists are cleared and rebuilt from the current stockId.
    /// </summary>
    protected override void OnUncoverStart(bool fromOpaqueFullScreen)
    {
        base.OnUncoverStart(fromOpaqueFullScreen);
        _designsourceItems.Clear();
        _materialItems.Clear();
        this.UpdateUI();
    }

    /// <summary>
    /// Sets the preselected design and the shop entry path, then builds the category tabs.
    /// Selecting the first category also rebuilds the design list.
    /// </summary>
    public void Init(string stockId, GA.PathIntoShop pathIntoShop)
    {
        this.stockId = stockId;
        this.curPathIntoShop = pathIntoShop;

        this.items_category.Clear();
        // Despite its name, this list collects the costume types of owned items that have a stock
        // entry. Only those categories get a tab.
        List<string> excludeCategorys = new List<string>();
        foreach (CItem item in GameData.Items) {
            if (Def.stockDefinition.mStockList.ContainsKey(item.itemId) && !excludeCategorys.Contains(item.GetCostumePrototype().type)) {
                excludeCategorys.Add(item.GetCostumePrototype().type);
            }
        }
        foreach (KeyValuePair<string, CategoryPrototype> pair in Def.costumeDefinition.category) {
            if (excludeCategorys.Contains(pair.Key)) {
                // The flag items_category.Count == 0 marks only the first added category as
                // selected.
                this.items_category.Add(new CategoryListItemContext.DataPrototype(pair.Key, false, this.items_category.Count == 0, GameData.Character.gender, false));
            }
        }
        if (this.items_category.Count > 0) {
            this.items_category.GetComponent<UIGridEx>().SetCenterItemByIndex(0);
            // Going through the selectedCategory setter fills the design list for this category.
            this.selectedCategory = ((CategoryListItemContext.DataPrototype)this.items_category[0]).category;
        } else {
            this.items.Clear();
        }

        this.UpdateUI();
    }

    /// <summary>
    /// Resets every target widget first, so a missing or unowned stockId leaves the panel empty and
    /// opens the design list instead.
    /// </summary>
    public void UpdateUI()
    {
        _targetCostume.Clear();
        _designsourceItems.Clear();
        _materialItems.Clear();
        this._makeBtnObj.SetActive(false);
        _targetCostumeName.text = string.Empty;
        _targetCostumeGrade.score = 0;
        this.stockDef = null;

        _shopMoneyObj.SetActive(false);
        _haveCheckTarget.SetActive(false);

        // The target is shown only when stockId is non-empty and GameData.Items returns an item
        // for it.
        if (!string.IsNullOrEmpty(stockId) && (GameData.Items.GetItemByItemId(stockId) != null))
        {
            this.stockDef = Def.stockDefinition.GetStockInfo(stockId);
            this._targetCostume.Add(new RewardListItemContext.DataPrototype(new CReward(RewardType.design, stockId, 1), false, RewardFromType.Make));
            this._targetCostumeName.text = ST.GetCostumeName(stockId);
            this._targetCostumeGrade.score = Def.costumeDefinition.costumes[stockId].grade;

            this.UpdateDesignSourceAndMaterial();

            this._makeBtnObj.SetActive(true);
            // The price is written with digit grouping, for example 1234567 becomes "1,234,567".
            this._labelPrice.text = string.Format("{0:###,###,###}", stockDef.price.AdjustedPrice);
            this.UICurrency.currency = stockDef.price.currency;
            UpdateCurrency(stockDef.price);
            // Once a target is shown, the design list slides down out of the way.
            OnClickHideDesignList();

            // Counts as owned if the costume is in this gender's items, in the other gender's
            // items, or waiting in messenger rewards.
            bool haveItem = GameData.Items.HaveItemByItemId(stockId) || GameData.OtherGenderItems.HaveItemByItemId(stockId) || GameData.RemainMessengerRewards.HasRewardByCostumeId(stockId);
            this._haveCheckTarget.SetActive(haveItem);
        } else {
            OnClickShowDesignList();
        }
    }

    /// <summary>
    /// Fills the source and material lists only for making stocks that have at least one design
    /// source. Materials are skipped when there are no sources.
    /// </summary>
    void UpdateDesignSourceAndMaterial()
    {
        // Resets the scale first, so a list with 1 to 3 sources, or more than 5, keeps full size
        // after a previous shrink.
        _designsourceItems.gameObject.transform.localScale = Vector3.one;
        if (stockDef is MakingStockPrototype) {
            var d = stockDef as MakingStockPrototype;
            if (!d.designSources.IsNullOrEmpty()) {
                for(var i = 0; i < d.designSources.Count; i++)
                {
                    _designsourceItems.Add(new CostumeListItemContext.DataPrototype(d.designSources[i]));
                }

                // Shrinks longer source rows so they fit: 5 sources use scale 0.6 and 4 use 0.75.
                if (d.designSources.Count == 5) {
                    _designsourceItems.gameObject.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
                }
                else if (d.designSources.Count == 4) {
                    _designsourceItems.gameObject.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
                }

                for(var i = 0; i < d.materials.Count; i++)
                {
                    _materialItems.Add(new MaterialNeedListItemContext.DataPrototype(d.materials[i].materialId, d.materials[i].qty));
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the design list from every stock entry. It keeps entries the player holds an item
    /// for whose costume matches the character's gender and the selected category.
    /// </summary>
    void RefreshItemList()
    {
        List<ShopListItemContext.DataPrototype> resultList = new List<ShopListItemContext.DataPrototype>();
        foreach (var stock in Def.stockDefinition.mStockList) {
            StockPrototypeBase stockInfo = stock.Value;
            // Assumes every stock id has a costume definition, because the dictionary indexer
            // throws on a missing key.
            CostumePrototype costumeInfo = Def.costumeDefinition.costumes[stock.Key];

            var item = GameData.Items.GetItemByItemId(stock.Key);
            if (item == null) {
                continue;
            }

            if (costumeInfo.gender == GameData.Character.gender &&
                costumeInfo.IsEnsureCategory(selectedCategory)) {
                bool isSelect = stockId == stock.Key;
                resultList.Add(new ShopListItemContext.DataPrototype { stockId = stock.Key, isSelect = isSelect, stockInfo = stockInfo, forGift = false, isDesign = true });
            }
        }
		resultList.Sort(new DesignShopPanel.StockCompare());
        items.Clear();
        // If nothing matches, the list is left cleared and no centering happens.
        if (resultList.IsNullOrEmpty()) return;
        int focusIndex = 0;
        for (int i = 0; i < resultList.Count; i++)
        {
			// The last entry marked selected becomes the focus index, otherwise index 0.
			if(resultList[i].isSelect) focusIndex = i;
            items.Add(resultList[i]);
        }
        // The list is centered on the focus only when it holds more than 2 entries.
        if(items.Count > 2)
            items.GetComponent<UIGridEx>().SetCenterItemByIndex(focusIndex, 0.01f);
    }

    /// <summary>
    /// Marks only the clicked tab as selected and centers it. The selectedCategory assignment
    /// inside the loop rebuilds the design list as soon as index idx is reached.
    /// </summary>
    void OnClickCategory(int idx, bool force = false)
    {
        for (int i = 0; i < items_category.Count; i++)
        {
            var data = (CategoryListItemContext.DataPrototype)items_category[i];
            if (i == idx)
            {
                this.selectedCategory = data.category;
                data.isSelect = true;
            }
            else
            {
                data.isSelect = false;
            }
            // Assigning back through the indexer hands the changed selection flag to the list
            // source.
            items_category[i] = data;
        }
        items_category.GetComponent<UIGridEx>().SetCenterItemByIndex(idx, 0.01f);
    }

    /// <summary>
    /// Moves the selection mark to the clicked stock and rebuilds the target view for it.
    /// </summary>
    void OnClickStock(int index)
    {
        var stockOne = ((ShopListItemContext.DataPrototype)items[index]);

        this.stockId = stockOne.stockId;
        for (var i = 0; i < items.Count; i++)
        {
            var item = ((ShopListItemContext.DataPrototype)items[i]);
            if (item.isSelect == true)
            {
                item.isSelect = false;
                items[i] = item;
            }
        }

        stockOne.isSelect = true;
        items[index] = stockOne;

        this.UpdateUI();
    }

	public void OnClickShowDesignList()
	{
		// Animates the list up to its shown position over 0.5 seconds. The buttons swap only after
		// the animation finishes.
		Util.RollUp(this, 0.5f, _designListTr.anchoredPosition3D, new Vector3(0, 0, 0), (v) => {
			_designListTr.anchoredPosition3D = v;
		}, null, 
		Util.EasedInOutValue,
		()=>{
			_hideDesignListBtnObj.SetActive(true);
			_showDesignListBtnObj.SetActive(false);
		});
	}

	public void OnClickHideDesignList()
	{
		Util.RollUp(this, 0.5f, _designListTr.anchoredPosition3D, new Vector3(0, -902, 0), (v) => {
                _designListTr.anchoredPosition3D = v;
		}, null,
		Util.EasedInOutValue,
		()=>{
            _hideDesignListBtnObj.SetActive(false);
            _showDesignListBtnObj.SetActive(true);
		}
	);}

    /// <summary>
    /// Refuses to make a costume the player already holds in GameData.Items. Outside a tutorial it
    /// also checks the price, every design source and each material quantity before sending.
    /// </summary>
    public void OnClickMake()
    {
        if(GameData.Items.HaveItemByItemId(stockId))
        {
            OverlayIconManager.Instance.ShowSimpleNotice(ST.Get("alreadyHaveItem"));
            return;
        }

        // While a tutorial runs, the currency, source and material checks are all skipped.
        if(TutorialManager.Instance.CurrentRunningTutorial == null)
        {
            // If the currency is short, EnsureAssetEnough returns false and the method stops
            // without its own notice.
            if (!GameData.EnsureAssetEnough(stockDef.price.currency, stockDef.price.AdjustedPrice))
            {
                return;
            }

            if(stockDef is MakingStockPrototype)
            {
                var makingDef = stockDef as MakingStockPrototype;
                if(!makingDef.designSources.IsNullOrEmpty())
                {
                    for(var i = 0; i < makingDef.designSources.Count; i++)
                    {
                        if(!GameData.Items.HaveItemByItemId(makingDef.designSources[i]))
                        {
                            OverlayIconManager.Instance.ShowSimpleNotice(ST.Get("textNotHaveDesignSource"));
                            return;
                        }
                    }
                }

                for(var i = 0; i < makingDef.materials.Count; i++)
                {
                    // For example, needing qty 3 while holding 2 stops with the
                    // not-enough-material notice.
                    if(GameData.Materials.GetCnt(makingDef.materials[i].materialId) < makingDef.materials[i].qty)
                    {
                        OverlayIconManager.Instance.ShowSimpleNotice(ST.Get("textNotEnoughMaterial"));
                        return;
                    }
                }
            }
        }
        
        // Requests one item. It is marked free only when the tutorial's free purchase stock id
        // equals stockId.
        new ItemMake(stockId, 1, TutorialManager.Instance.freePurchaseStockId == stockId).Send((r) =>
        {
            // Shows the reward panel. Its close callback runs UpdateUI so ownership and costs
            // refresh.
            UI.Appear<SimpleRewardGetPanel>((p) => p.Init(r.rewards, RewardFromType.Make, true), (p) => UpdateUI());
            for (int i = 0; i < r.rewards.Count; i++)
            {
                // Reports one analytics event for each reward whose costume id has a costume
                // definition.
                var costumeId = r.rewards[i].GetCostumeId();
                if (Def.costumeDefinition.costumes.ContainsKey(costumeId))
                {
                    PhoneInterface.analyzerProvider.MakeClothes(Def.costumeDefinition.costumes[costumeId].type, curPathIntoShop);
                    
                }
            }
        }, null);
    }

    /// <summary>
    /// Money and gem prices hide the shop balance. The ct, pt and ad currencies show the icon and
    /// the held amount. Any other currency throws.
    /// </summary>
    private void UpdateCurrency(PricePrototype price)
    {
        switch(price.currency) {
            case Currency.money:
            case Currency.gem:
            _shopMoneyObj.SetActive(false);
                break;

            case Currency.ctMoney:
            case Currency.ptMoney:
            case Currency.adMoney:
            _shopMoneyObj.SetActive(true);
            ShopMoneyCurrencyIcon.currency = price.currency;
            _labelShopMoney.text = string.Format(ST.Get("format_digitGrouping"), GameData.Account.GetAmtByCurrency(price.currency));
                break;

            default:
                throw new Exception("undefined currency! = " + price.currency);
        }
    }
    #endregion
}
