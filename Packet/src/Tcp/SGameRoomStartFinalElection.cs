/*
 * Cue with no payload that starts the final election in ContestGameData.
 */
namespace Tcp
{
    public class SGameRoomStartFinalElection : ServerPacket
	{
        public SGameRoomStartFinalElection()
		{
			
		}
		
		public override void OnReceive()
		{
			Singleton<ContestGameData>.instance.StartFinalElection();
		}
	}
}
