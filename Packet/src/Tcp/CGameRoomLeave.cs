/*
 * Asks the server to leave the current game room; the reply carries no data, and the response
 * handler takes no action.
 */
namespace Tcp
{
    public class CGameRoomLeave : RespondableClientPacket<CGameRoomLeave.ReceiveData>
    {
        public class ReceiveData : ReceiveDataBase
        {
            public ReceiveData()
            {
            }
        }

        public CGameRoomLeave()
        {
        }

        protected override void OnResponse(CGameRoomLeave.ReceiveData data)
        {
        }
    }
}
