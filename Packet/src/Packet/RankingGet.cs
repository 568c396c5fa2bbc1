/*
 * Requests one page of a ranking of the given type, sending the friend account ids along with it;
 * OnResponse stores nothing. The local aliases let the class name its nested SendData and
 * ReceiveData directly in its base type.
 */
using System.Collections.Generic;
using static RankingDataSource;

namespace Packet
{
    using SendData = RankingGet.SendData;
    using ReceiveData = RankingGet.ReceiveData;

    public class RankingGet: Packet<SendData, ReceiveData>
    {
        public RankingGet(RankingType rankingType, int page, List<string> friendAccountIds) : base(
            association: true,
            sendData: new SendData
            {
                rankingType = rankingType,
                page = page,
                friendAccountIds = friendAccountIds
            }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
            public RankingType rankingType;
            public int page;
            public List<string> friendAccountIds;
        }

        public class ReceiveData : ReceiveDataBase
        {
            /// <summary>
            /// Nullable, so a reply can leave out the player's rank change and the end rank.
            /// </summary>
            public RankDelta? myRankDelta;
            public int? endRank;
            public List<RankingDataPrototype> rankingData;
        }
    }
}
