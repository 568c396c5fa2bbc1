/*
 * Carries no data, and its receive handler takes no action.
 */
namespace Tcp
{
    public class SGameRoomStartPreElection : ServerPacket
    {
        public SGameRoomStartPreElection()
        {

        }

        public override void OnReceive()
        {
        }
    }
}
