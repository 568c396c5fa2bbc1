/*
 * Adds another player who joined the game room to ContestGameData, using the member record.
 */
namespace Tcp
{
    public class SGameRoomOtherUserJoin : ServerPacket
	{
        public CContestGameRoom.Member player;

        public SGameRoomOtherUserJoin(){

		}
		
		public override void OnReceive()
		{
			Singleton<ContestGameData>.instance.JoinOtherUser(player);
		}
	}
}
