/*
 * Passes the decision round result, a choice map keyed by string and the next player ids, to
 * ContestGameData.
 */
using System.Collections.Generic;

namespace Tcp
{
	public class SContestDecisionMakingResult : ServerPacket
	{
        public Dictionary<string, int> choiceMap;
        public List<string> nextPlayerIds;

        public SContestDecisionMakingResult()
        {
        }

        public override void OnReceive()
        {
            Singleton<ContestGameData>.instance.OnDecisionMakingResult(choiceMap, nextPlayerIds);
        }
    }
}
