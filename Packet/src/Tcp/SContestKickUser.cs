/*
 * Server notice with no payload that ContestGameData handles as a kick of the user.
 */
namespace Tcp
{
    public class SContestKickUser : ServerPacket
    {
        public SContestKickUser()
        {
        }
        
        public override void OnReceive()
        {
            Singleton<ContestGameData>.instance.OnKickUser();
        }
    }
}
