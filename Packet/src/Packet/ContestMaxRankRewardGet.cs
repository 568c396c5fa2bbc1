/*
 * Claims the contest max-rank reward and replaces GameData.Account.contestInfo with the reply's
 * contest info unconditionally, unlike the nullable handling in BonusBoxContestRewardGet; rewards,
 * reward ranks and the renew flag are not applied here.
 */
using System.Collections.Generic;

namespace Packet {
    public class ContestMaxRankRewardGet : Packet<ContestMaxRankRewardGet.SendData, ContestMaxRankRewardGet.ReceiveData> {
        public ContestMaxRankRewardGet() : base(true, new SendData() { }, false, true) { }
        protected override void OnResponse(ReceiveData data)
        {
            GameData.Account.contestInfo = data.contestInfo;
        }

        public class SendData : SendDataBase
        {
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<CReward> rewards;
            public CContestInfo contestInfo;
            public List<int> rewardGetRank;
            public bool isRenew;
        }
    }
}
