/*
 * Buys one or more stock entries, sending isTutorial as given. The server's asset delta is then
 * applied to the account, tagged with GetUseType.Purchase.
 */
using System.Collections.Generic;

namespace Packet
{
    public class ItemPurchase : Packet<ItemPurchase.SendData, ItemPurchase.ReceiveData>
    {
        public ItemPurchase(List<string> stockIds, bool isTutorial)
            : base(useBusyCursor: true, sendData: new SendData { stockIds = stockIds, isTutorial = isTutorial })
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            // Only the deltaInfo list is checked for emptiness; the rewards list stays in
            // ReceiveData.
            if (!data.assetDeltaInfo.deltaInfo.IsNullOrEmpty())
            {
                GameData.Account.ApplyAssetDeltaInfo(data.assetDeltaInfo, GetUseType.Purchase);
            }
        }

        public class SendData : SendDataBase
        {
            public List<string> stockIds;
            public bool isTutorial;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<CReward> rewards;
            public AssetDeltaInfo assetDeltaInfo;
        }
    }
}
