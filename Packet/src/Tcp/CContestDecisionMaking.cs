/*
 * Client packet carrying the player's choice in a contest decision, as an integer.
 */
namespace Tcp
{
    public class CContestDecisionMaking : ClientPacket
    {
        public int select;
        public CContestDecisionMaking(int select)
        {
            this.select = select;
        }
    }
}
