/*
 * Buys a special box from a set stock with a purchase key and gender string. The asset delta is
 * applied when present. The purchase is then recorded in the log and in analytics.
 */
using System.Collections.Generic;

namespace Packet
{
    using SendData = SpecialBoxPurchase.SendData;
    using ReceiveData = SpecialBoxPurchase.ReceiveData;
    using GA = global::GA;

    public class SpecialBoxPurchase : Packet<SendData, ReceiveData>
    {
        public SpecialBoxPurchase(string setStockId, string purchaseKey, string gender) : base(association: true,
            sendData: new SendData
            {
                setStockId = setStockId,
                purchaseKey = purchaseKey,
                gender = gender
            }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            if (data.assetDeltaInfo != null)
            {
                GameData.Account.ApplyAssetDeltaInfo(data.assetDeltaInfo, GetUseType.SpecialBox);
            }

            //WAG
            PhoneInterface.logProvider.LogSpecialboxGet(sendData.setStockId);
            // The currency is chosen from the first deltaInfo key as enumerated: sBoxVoucher
            // counts as a ticket purchase, and any other key as a gem purchase.
            PhoneInterface.analyzerProvider.NewItem(GA.NewItemAction.Buy, new List<RewardType>(data.assetDeltaInfo.deltaInfo.Keys)[0] == RewardType.sBoxVoucher ? GA.GemOrTicket.Ticket : GA.GemOrTicket.Gem);
        }

        public class SendData : SendDataBase
        {
            public string setStockId;
            public string purchaseKey;
            public string gender;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<CReward> rewards;
            public AssetDeltaInfo assetDeltaInfo;
        }
    }
}
