/*
 * Tells the server that the client has finished loading the game room; the empty reply needs no
 * client-side handling.
 */
namespace Tcp
{
    public class CGameRoomLoadDone : RespondableClientPacket<CGameRoomLoadDone.ReceiveData>
    {
        public class ReceiveData : ReceiveDataBase
        {
            public ReceiveData()
            {
            }
        }

        public CGameRoomLoadDone()
        {
        }

        protected override void OnResponse(CGameRoomLoadDone.ReceiveData data)
        {
        }
    }
}
