/*
 * Pushes the server's current room state prototype to the sync handler in ContestGameData.
 */
namespace Tcp
{
    public class SGameRoomSync : ServerPacket
    {
        public GameRoomStatePrototype roomState;

        public SGameRoomSync()
        {

        }

        public override void OnReceive()
        {
            Singleton<ContestGameData>.instance.OnGameRoomSync(roomState);
        }
    }
}
