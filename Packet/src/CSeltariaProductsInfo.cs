/*
 * Loads cash products from the Seltaria SDK and sorts them into a map of regular gem products
 * keyed by product id, plus a single monthly product. RefreshList returns an awaitable request
 * that completes once the SDK callback has rebuilt the map. Each SDK entry is wrapped in a
 * CSeltariaProductInfo struct, which reads its raw data and answers the purchase-button adapter
 * queries for price, counts, currency and active promotion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CSeltariaProductsInfo
{
    public Dictionary<string, AssetGemPurchaseBtnListItemAdapter> gemNormalProductMap = new Dictionary<string, AssetGemPurchaseBtnListItemAdapter>();
    public AssetGemPurchaseBtnListItemAdapter monthlyProduct;

    public Yieldable RefreshList()
    {
        AsyncRequest<bool> ar = new AsyncRequest<bool>();
        // With no logged-in user, the request completes at once with true and the map is left as
        // it was.
        if (Seltaria.SeltariaSDK.Instance.LoggedInUserId < 1)
        {
            ar.Set(true);
            return ar;
        }

        Seltaria.SeltariaSDK.Instance.GetCashProducts((List<Seltaria.ProductInfo> list) =>
        {
            gemNormalProductMap.Clear();

            foreach (Seltaria.ProductInfo info in list)
            {
                var item = new CSeltariaProductInfo(info);
                // Assigning the struct to the interface variable boxes it, so each stored adapter
                // is a boxed copy.
                AssetGemPurchaseBtnListItemAdapter itemA = item;
                
                string productid = itemA.GetPid();
                if (productid.IsNullOrEmpty())
                    continue;

                // Product id "0" is kept as monthlyProduct and product id "10" is skipped, so
                // neither enters the regular map.
                if (productid == "0")
                {
                    monthlyProduct = itemA;
                    continue;
                }

                if (productid == "10") //package
                    continue;
               
                // Dictionary.Add throws ArgumentException if the SDK list repeats a product id.
                gemNormalProductMap.Add(productid, itemA);
            }

            ar.Set(true);
        },
        (string errorCode, string errorMsg, Dictionary<string, object> otherInfos) =>
        {
            // int.Parse throws FormatException when the error code is not numeric.
            AuthProvider.OnSDKFailure(int.Parse(errorCode), errorMsg, otherInfos, true, () => { });
        });

        return ar;
    }

    public AssetGemPurchaseBtnListItemAdapter GetNormalProductInfo(string pid)
    {
        if (!gemNormalProductMap.ContainsKey(pid))
            return null;
        return gemNormalProductMap[pid];
    }

    public bool IsInitAtLeastOnce()
    {
        // Reports true only after a refresh has put at least one regular product in the map. A
        // list holding only the monthly or package entries leaves it false.
        return gemNormalProductMap.IsNullOrEmpty() == false;
    }

    public struct CSeltariaProductInfo : AssetGemPurchaseBtnListItemAdapter
    {
        private string pid;
        private string productid;
        
        private int bonus;
        private int paid;
        private int total;
        private string kind;

        private string localprice;
        private int localpriceint;

        private string name;
        private string price;
        private int priceInt;
        private int account_limit;
        private int purchase_count;
        private long start_time;
        private long end_time;
        private Dictionary<string, object> promos;
       

        public CSeltariaProductInfo(Seltaria.ProductInfo info)
        {
            var rawData = (Dictionary<string, object>)info.RawData;
            pid = info.ProductID;
            // productid, kind and account_limit are read without key checks and cast directly. A
            // missing key throws KeyNotFoundException, and a value of another type throws
            // InvalidCastException. When absent, purchase_count defaults to 0, the start and end
            // times to -1 and promos to null.
            productid = (string)rawData["productid"];
            paid = info.PaidCash;
            bonus = info.BonusCash;
            total = paid + bonus;

            kind = (string)rawData["kind"];

            localprice = info.LocalPrice;
            priceInt = info.PriceInt;
            localpriceint = priceInt;
            price = info.PriceText;
            name = info.Name;

            account_limit = (int)rawData["account_limit"];
            purchase_count = rawData.ContainsKey("purchase_count") ? (int)rawData["purchase_count"] : 0;

            start_time = -1;
            end_time = -1;
            if (rawData.ContainsKey("start_time"))
            {
                start_time = (int)rawData["start_time"];
            }
            if (rawData.ContainsKey("end_time"))
            {
                end_time = (int)rawData["end_time"];
            }

            promos = null;
            if (rawData.ContainsKey("promos"))
            {
                promos = (Dictionary<string, object>)rawData["promos"];
            }
        }

        public string GetPid()
        {
            return pid;
        }

        public int GetCount()
        {
            return total;
        }

        public Currency GetCurrency()
        {
            // Any "$" in the local price text means USD, and everything else is treated as KRW.
            return localprice.Contains("$") ? Currency.USD : Currency.KRW;
        }

        public string GetIconName()
        {
            return Def.stockDefinition_c.gemIcons[pid];
        }

        public float GetPriceActual()
        {
            // USD divides priceInt by 1000, so 4990 gives 4.99. KRW returns priceInt unchanged.
            return this.GetCurrency() == Currency.USD ? priceInt/1000.0f : priceInt;
        }

        public float GetPriceFake()
        {
            // Scales the price by total over paid. For example, priceInt 1000, paid 100 and bonus
            // 20 give 1000 / 100 * 120 = 1200, and the USD division by 1000 then applies.
            float pricef = priceInt/(float)paid*total;
            return this.GetCurrency() == Currency.USD ? pricef/1000.0f : pricef;
        }

        public string GetStockName()
        {
            return name;
        }

        public int GetOrgCount()
        {
            return paid;
        }

        public int GetBonusCount()
        {
            return bonus;
        }

        public CFirstPurchaseEventInfo? GetFirstPurchaseEventInfo()
        {
            if (promos == null)
                return null;

            Dictionary<string, object> promoInfo = null;
            // Takes the first promo, in dictionary enumeration order, whose type is cashmultiply,
            // whose cur_count is still below limit_count and whose start and end times include now
            // at both ends. The casts throw on entries that lack these keys.
            foreach(KeyValuePair<string, object> pair in promos)
            {
                var promoId = pair.Key;
                var info = (Dictionary<string, object>)pair.Value;
                if ("cashmultiply" != (string)info["type"])
                    continue;

                int limit_count = (int)info["limit_count"];
                int cur_count = (int)info["cur_count"];
                if (cur_count >= limit_count)
                    continue;

                int start_time = (int)info["start_time"];
                int end_time = (int)info["end_time"];
                int now = Util.GetCurrentUtcTimestamp();
                if (now < start_time || now > end_time)
                    continue;

                promoInfo = info;
                break;
            }

            if (promoInfo == null)
                return null;

            return new CFirstPurchaseEventInfo(promoInfo);
        }
    }
}
