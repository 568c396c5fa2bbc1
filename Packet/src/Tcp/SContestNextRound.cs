/*
 * Moves the contest to the next round and hands ContestGameData the NPC choice map, keyed by
 * string id.
 */
using System.Collections.Generic;

namespace Tcp
{
    public class SContestNextRound : ServerPacket
    {
        public Dictionary<string, int> npcChoiceMap;

        public SContestNextRound()
        {
        }
        
        public override void OnReceive()
        {
            Singleton<ContestGameData>.instance.NextRound(npcChoiceMap);
        }
    }
}
