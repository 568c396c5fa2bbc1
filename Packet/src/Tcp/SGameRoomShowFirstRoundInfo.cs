/*
 * Server cue with no payload that has ContestGameData show the first round information.
 */
namespace Tcp
{
    public class SGameRoomShowFirstRoundInfo : ServerPacket
    {
        public SGameRoomShowFirstRoundInfo()
        {
        }

        public override void OnReceive()
        {
            Singleton<ContestGameData>.instance.OnGameRoomShowFirstRoundInfo();
        }
    }
}
