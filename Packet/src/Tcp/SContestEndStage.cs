/*
 * Ends a contest stage by passing the ranked result list and the per-key max ranks to
 * ContestGameData.EndStage.
 */
using System.Collections.Generic;

namespace Tcp
{
    public class SContestEndStage : ServerPacket
    {
        public List<string> resultRankList;
        public Dictionary<string, int> maxRanks;

        public SContestEndStage()
        {
        }
        
        public override void OnReceive()
        {
            Singleton<ContestGameData>.instance.EndStage(resultRankList, maxRanks);
        }
    }
}
