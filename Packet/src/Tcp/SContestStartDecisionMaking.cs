/*
 * Opens a decision-making phase and passes ContestGameData the DateTime at which the server ends
 * it.
 */
using System;

namespace Tcp
{
    public class SContestStartDecisionMaking : ServerPacket
    {
        public DateTime endDtm;

        public SContestStartDecisionMaking()
        {
        }
        
        public override void OnReceive()
        {
            Singleton<ContestGameData>.instance.OnStartDecisionMaking(endDtm);
        }
    }
}
