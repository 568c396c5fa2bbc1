/*
 * Shows a cart of stocks keyed by stock id and totals their price. Init keeps a reference to the
 * caller's dictionary, clears the two result lists and builds the rows. Removing a row deletes its
 * entry from that same dictionary and records the id in removedItemIds. OnClickPurchase checks
 * every stock and, if all pass, copies the ids into purchaseItemIds and closes. The panel reports
 * its outcome only through these two public lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CartPanel : ModalPanel
{
    [SerializeField]
    private ListItemSource items;
    [SerializeField]
    public GameObject[] _priceObjs;
    [SerializeField]
    public GameObject _eventpriceObj;
    [SerializeField]
    public Button _purchaseButton;
    [SerializeField]
    private RectTransform _backgroundRectTransform;

    /// <summary>
    /// This is the dictionary passed to Init, not a copy. OnRemoveItem's removals are therefore
    /// visible to whoever holds it.
    /// </summary>
    private Dictionary<string, StockPrototypeBase> stockMap;

    [HideInInspector]
    public List<string> removedItemIds = new List<string>();
    [HideInInspector]
    public List<string> purchaseItemIds = new List<string>();

    protected override void Awake()
    {
        base.Awake();
        items.Binder = (index, gameObject, dataObject) =>
         {
             var cartListItemContext = gameObject as CartListItemContext;
             cartListItemContext.data = dataObject as CartListItemContext.DataPrototype;
             cartListItemContext.index = index;
             cartListItemContext.OnRemove = OnRemoveItem;
         };
    }

    protected override void OnAppearStart()
    {
        base.OnAppearStart();
        SoundManager.PlayOneShot("PurchasePopup");
    }

    public void Init(Dictionary<string, StockPrototypeBase> stockMap)
    {
        this.stockMap = stockMap;

        purchaseItemIds.Clear();
        removedItemIds.Clear();
        RefreshItemList();
    }

    public void OnClickPurchase()
    {
        // UI로 점검 불가능하고, 있을 수 없는 상황. 그냥 코드로 글빠이 시젼
        foreach (var pair in stockMap)
        {
            var value = pair.Value;
            // Only normal stock has a level requirement. One stock above the account level blocks
            // the whole purchase.
            if (value is NormalStockPrototype)//only for normal_stock
            {
                NormalStockPrototype normalData = (value as NormalStockPrototype);
                if(normalData.unlockLev > GameData.Account.GetLev())
                {
                    OverlayIconManager.Instance.ShowSimpleNotice(ST.Get("notiExistLevelLimitCostume"));
                    return;
                }
            }

            // One item the account already owns also blocks the purchase, and purchaseItemIds
            // stays empty.
            if (GameData.Items.HaveItemByItemId(pair.Key, false))
            {
                OverlayIconManager.Instance.ShowSimpleNotice(ST.Get("notiExistAlreadyHaveItem"));
                return;
            }
        }

        // Ids are recorded only after every stock passes both checks, immediately before the panel
        // closes.
        purchaseItemIds = new List<string>(stockMap.Keys.ToArray());
        UI.Disappear(this);
     }

    public void RefreshItemList()
    {
        items.Clear();

        foreach (var pair in stockMap)
        {
            items.Add(new CartListItemContext.DataPrototype
            {
                stockId = pair.Key,
                stockInfo = pair.Value
            });
        }

        // The first row's stock type decides the price display for the whole cart: event-token
        // cost or currency totals. This needs at least one entry, which OnRemoveItem ensures by
        // closing instead of refreshing when the map empties.
        if ((items[0] as CartListItemContext.DataPrototype).stockInfo is EventStockPrototype)
        {
            UpdateEventTokenCost();
        }
        else
        {
            UpdateCost();
        }
               
    }

    private void OnRemoveItem(int index)
    {

        CartListItemContext.DataPrototype data = items[index] as CartListItemContext.DataPrototype;
        string stockId = data.stockId;
        stockMap.Remove(stockId);
        // The id goes into removedItemIds before the emptiness check, so removing the last item is
        // also recorded.
        removedItemIds.Add(stockId);

        if (stockMap.Count == 0)
        {
            OnClickBack();
        }
        else
        {
            RefreshItemList();
        }
    }


    private void UpdateCost()
    {
        Dictionary<Currency, int> currencyMap = new Dictionary<Currency, int>();
        for (int i = 0; i < items.Count; i++)
        {
            CartListItemContext.DataPrototype data = items[i] as CartListItemContext.DataPrototype;

            StockPrototypeBase stockData = data.stockInfo;
            PricePrototype price = stockData.price;
            // AdjustedPrice is truncated to int before it is summed.
            int priceNum = (int)price.AdjustedPrice;
            Currency currency = price.currency;

            if (!currencyMap.ContainsKey(currency))
                currencyMap[currency] = 0;

            // Prices are summed per currency. For example, gem 1200, gem 300 and gold 500 give gem
            // 1500 and gold 500, which takes two price rows.
            int sum = currencyMap[currency] + priceNum;
            currencyMap[currency] = sum;
        }

        //product total price setting
        for (int i = 0; i < _priceObjs.Length; i++)
        {
            _priceObjs[i].SetActive(false);
        }
        _eventpriceObj.SetActive(false);


        int j = 0;
        // One price row is shown per distinct currency, in dictionary order. _priceObjs needs at
        // least as many entries as there are distinct currencies.
        foreach (var pair in currencyMap)
        {
            _priceObjs[j].SetActive(true);
            _priceObjs[j].GetComponentInChildren<Text>().text = string.Format("{0:###,###,###}", pair.Value);
            _priceObjs[j].GetComponentInChildren<PrefabLoader>().EnsureLoad();
            _priceObjs[j].GetComponentInChildren<UICurrencyIcon>().currency = pair.Key;
            j++;
        }

        // The background grows by 80 per shown price row from a base of 1186. Two currencies give
        // a height of 1346.
        _backgroundRectTransform.sizeDelta = new Vector2(_backgroundRectTransform.sizeDelta.x, 1186 + 80 * j);
    }

    private void UpdateEventTokenCost()
    {
        for (int i = 0; i < _priceObjs.Length; i++)
        {
            _priceObjs[i].SetActive(false);
        }
        
        int sum = 0;
        for (int i = 0; i < items.Count; i++)
        {
            CartListItemContext.DataPrototype data = items[i] as CartListItemContext.DataPrototype;

            StockPrototypeBase stockData = data.stockInfo;
            EventStockPrototype price = (stockData as EventStockPrototype);
            // Every row is cast to EventStockPrototype, so this path expects the whole cart to be
            // event stock.
            int priceNum = price.cost;
            sum += priceNum;
        }


        _eventpriceObj.SetActive(true);
        _eventpriceObj.GetComponentInChildren<Text>().text = string.Format("{0:###,###,###}", sum);

        // The token icon comes from the first row only, so all rows are assumed to use the same
        // token.
        EventStockPrototype proto = (items[0] as CartListItemContext.DataPrototype).stockInfo as EventStockPrototype;
        _eventpriceObj.GetComponentInChildren<RawImage>().texture = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, proto.tokenIconName);
    }
}
