/*
 * Hands ContestGameData the server's full list of game room members through its player sync
 * handler.
 */
using System.Collections.Generic;

namespace Tcp
{
    public class SGameRoomSyncPlayers : ServerPacket
    {
        public List<CContestGameRoom.Member> players;

        public SGameRoomSyncPlayers()
        {

        }

        public override void OnReceive()
        {
            Singleton<ContestGameData>.instance.OnGameRoomSyncPlayers(players);
        }
    }
}
