/*
 * Claims the pictorial bonus box reward; OnResponse applies only the asset delta, under the same
 * GetUseType.BonusBox as the contest box, and does not process the rewards list.
 */
using System.Collections.Generic;

namespace Packet {
    public class BonusBoxPictorialRewardGet : Packet<BonusBoxPictorialRewardGet.SendData, BonusBoxPictorialRewardGet.ReceiveData> {
        public BonusBoxPictorialRewardGet() : base(true, new SendData() { }, false, true) { }
        protected override void OnResponse(ReceiveData data)
        {
            GameData.Account.ApplyAssetDeltaInfo(data.assetDelta, GetUseType.BonusBox);
        }

        public class SendData : SendDataBase
        {
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<CReward> rewards;
            public AssetDeltaInfo assetDelta;
        }
    }
}
