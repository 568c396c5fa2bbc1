/*
 * Before the final election, replaces ContestGameData's game room with the server's snapshot
 * through UpdateGameRoom, the same call the join reply uses.
 */
namespace Tcp
{
    public class SGameRoomStartPrepareFinalElection : ServerPacket
    {
        public CContestGameRoom gameRoom;

        public SGameRoomStartPrepareFinalElection()
        {

        }

        public override void OnReceive()
        {
            Singleton<ContestGameData>.instance.UpdateGameRoom(gameRoom);
        }
    }
}
