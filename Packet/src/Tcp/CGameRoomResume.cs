/*
 * Requests resuming the game room; the reply type declares the next sync time and a room state
 * prototype.
 */
using System;

namespace Tcp
{
    public class CGameRoomResume : RespondableClientPacket<CGameRoomResume.ReceiveData>
    {
        public class ReceiveData : ReceiveDataBase
        {
            public DateTime nextSyncDtm;
            public GameRoomStatePrototype roomState;
        }

        public CGameRoomResume()
        {
        }

        protected override void OnResponse(CGameRoomResume.ReceiveData data)
        {
        }
    }
}
