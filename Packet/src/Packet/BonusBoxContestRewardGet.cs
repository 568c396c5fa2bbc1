/*
 * Claims the contest bonus box reward and applies the returned asset changes under
 * GetUseType.BonusBox.
 */
using System.Collections.Generic;

namespace Packet {
public class BonusBoxContestRewardGet : Packet<BonusBoxContestRewardGet.SendData, BonusBoxContestRewardGet.ReceiveData> {
        public BonusBoxContestRewardGet() : base(true, new SendData() {}, false, true) { }
        protected override void OnResponse(ReceiveData data)
        {
            // contestInfo is a nullable value, so when it is absent the stored contest info is
            // kept, while the asset delta below is applied in either case.
            if (data.contestInfo != null)
            {
                GameData.Account.contestInfo = data.contestInfo.Value;
            }

            GameData.Account.ApplyAssetDeltaInfo(data.assetDelta, GetUseType.BonusBox);
        }

        public class SendData : SendDataBase
        {

        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<CReward> rewards;
            public AssetDeltaInfo assetDelta;
            public CContestInfo? contestInfo;    // 성공시 갱신된 정보
        }
    }
}
