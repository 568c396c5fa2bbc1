/*
 * Crafts an item, then logs the resulting count, applies the asset changes and replaces any
 * updated materials.
 */
using System.Collections.Generic;

namespace Packet
{
    public class ItemMake : Packet<ItemMake.SendData, ItemMake.ReceiveData>
    {
        public ItemMake(string itemId, int cnt, bool isTutorial)
            : base(useBusyCursor: true, sendData: new SendData { itemId = itemId, cnt = cnt, isTutorial = isTutorial })
        { }

        protected override void OnResponse(ReceiveData data)
        {
            var item = GameData.Items.GetItemByItemId(sendData.itemId);
            // The logged count is the number of rewards received plus any count already held. For
            // example, 2 rewards with a held item of cnt 3 logs 5, and with no held item it logs
            // 2.
            var makeCnt = data.rewards.Count;

            if (item != null)
            {
                makeCnt += item.cnt;
                // The held item's expireAt is cleared.
                item.expireAt = null;
            }

            PhoneInterface.logProvider.LogCostumeMake(sendData.itemId, makeCnt);

            if (!data.assetDeltaInfo.deltaInfo.IsNullOrEmpty())
            {
                GameData.Account.ApplyAssetDeltaInfo(data.assetDeltaInfo, GetUseType.ItemMake);
            }

            // Each returned material replaces its cached counterpart through
            // GameData.Materials.Replace; a null or empty list changes nothing.
            if (!data.materials.IsNullOrEmpty())
            {
                for (int i = 0; i < data.materials.Count; i++)
                {
                    GameData.Materials.Replace(data.materials[i]);
                }
            }
        }

        public class SendData : SendDataBase
        {
            public string itemId;
            public int cnt;
            public bool isTutorial;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<CReward> rewards;
            public AssetDeltaInfo assetDeltaInfo;
            public List<CMaterial> materials;
        }
    }
}
