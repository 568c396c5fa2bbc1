/*
 * Starts contest loading in ContestGameData, using the full game room snapshot the packet carries.
 */
namespace Tcp
{
    public class SGameRoomStartLoading : ServerPacket
	{
        public CContestGameRoom gameRoom;
        public SGameRoomStartLoading()
		{
			
		}
		
		public override void OnReceive()
		{
			Singleton<ContestGameData>.instance.StartContestLoading(gameRoom);
		}
	}
}
