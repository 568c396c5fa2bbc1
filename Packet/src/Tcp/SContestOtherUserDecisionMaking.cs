/*
 * Reports one other player's decision, their account id and integer choice, to ContestGameData as
 * it arrives.
 */
namespace Tcp
{
    public class SContestOtherUserDecisionMaking : ServerPacket
    {
        public string accountId;
        public int choice;

        public SContestOtherUserDecisionMaking()
        {
        }
        
        public override void OnReceive()
        {
            Singleton<ContestGameData>.instance.OtherUserDecisionMaking(accountId, choice);
        }
    }
}
