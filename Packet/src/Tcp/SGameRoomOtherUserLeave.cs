/*
 * Reports another player leaving the room to ContestGameData, with a userRemove flag that starts
 * false.
 */
namespace Tcp
{
    public class SGameRoomOtherUserLeave : ServerPacket
    {
        public string accountId;
        public bool userRemove = false;

        public SGameRoomOtherUserLeave()
		{
			
		}
		
		public override void OnReceive()
		{
			Singleton<ContestGameData>.instance.LeaveOtherUser(accountId, userRemove);
		}
	}
}
