/*
 * Client packet with no fields and no reply type that signals a game room pause.
 */
namespace Tcp
{
    public class CGameRoomPause : ClientPacket
    {
        public CGameRoomPause()
        {

        }

    }
}
