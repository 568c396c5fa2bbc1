/*
 * Buys a shop item by stock type and definition key, optionally under a tutorial id, then applies
 * the reply to the account: asset deltas, repurchase infos and VIP experience. A reward animation
 * type can be given at construction. It is not sent to the server; it is kept on the instance and
 * reserved on the effect canvas when the reply arrives.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Packet
{
    public class ShopItemPurchase : Packet<ShopItemPurchase.SendData, ShopItemPurchase.ReceiveData>
    {
        public ShopItemPurchase(string stockType, string defKey, RewardType reservedAnimType = RewardType.undefined, string tutorialId = null) : base(
            association: false,
            sendData: new SendData()
            {
                stockType = stockType,
                defKey = defKey,
                tId = tutorialId,
            }, encrypt: false)
        {
            this.reservedAnimType = reservedAnimType;
        }

        private readonly RewardType reservedAnimType;

        protected override void OnResponse(ReceiveData data)
        {
            // The default undefined means no animation is reserved.
            if (reservedAnimType != RewardType.undefined)
            {
                UI.instance.effectCanvas.ReserveAnimation(reservedAnimType);
            }
            
            // assetDeltaInfo must be non-null; a null or empty deltaInfo skips the asset update.
            if (!data.assetDeltaInfo.deltaInfo.IsNullOrEmpty())
            {
                GameData.Account.ApplyAssetDeltaInfo(data.assetDeltaInfo, GetUseType.Purchase);
            }

            // Repurchase infos are replaced wholesale, and only when the reply includes them, so a
            // missing map keeps the current one.
            if (data.repurchaseInfos != null)
            {
                GameData.Account.repurchaseInfos = data.repurchaseInfos;
            }
            
            // The old value is captured before it is overwritten so the gain can be computed.
            // Example: 120 locally and 150 in the reply logs a gain of 30; a reply of 100 sets
            // vipExp to 100 and logs nothing.
            int pureVipExp = GameData.Account.vipExp;
            GameData.Account.vipExp = data.vipExp;
            int gainedVipExp = data.vipExp - pureVipExp;
            
            if (gainedVipExp > 0)
            {
                PhoneInterface.logProvider.LogVipExpGet(gainedVipExp, GetUseType.Purchase, null);
            }
        }

        public class SendData : SendDataBase
        {
            public string stockType;
            public string defKey;
            public string tId;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public TimeBaseIncreaser energy;
            public AssetDeltaInfo assetDeltaInfo;
            public Dictionary<string, DailyInitValue> repurchaseInfos;
            public int vipExp;
            public List<CReward> rewards;
        }
    }
}
