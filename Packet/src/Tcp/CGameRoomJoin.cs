/*
 * Asks the server to join a contest game room, sending the room id, schedule detail and costumes,
 * and then applies the typed reply. The response stores the returned room in the ContestGameData
 * singleton, marks the contest as playing and records content start. It then sets energy from the
 * server's value and timestamp, tagged as a contest use, and replaces the account's contest info
 * only when one was sent.
 */
namespace Tcp
{
    public class CGameRoomJoin : RespondableClientPacket<CGameRoomJoin.ReceiveData>
    {
        public class ReceiveData : ReceiveDataBase
        {
            public CContestGameRoom gameRoom;
            public TimeBaseIncreaser energy;
            public CContestInfo? contestInfo;
        }

        public string roomId;
        public CContestDefinition.ContestScheduleDetailInnerPrototype detailInfo;
        public System.Collections.Generic.List<CostumeInfo> costumes;
        public CGameRoomJoin(string roomId, CContestDefinition.ContestScheduleDetailInnerPrototype detailInfo, System.Collections.Generic.List<CostumeInfo> costumes)
        {
            this.roomId = roomId;
            this.detailInfo = detailInfo;
            this.costumes = costumes;
        }

        protected override void OnResponse(CGameRoomJoin.ReceiveData data)
        {
            Singleton<ContestGameData>.instance.UpdateGameRoom(data.gameRoom);

            Singleton<ContestGameData>.instance.IsPlaying = true;
            GameData.SetContentsStart();

            GameData.Account.energy.SetValueAndUpdateTimeForMinus(data.energy.value, data.energy.lastUpdate, EnergyUseType.Contest);

            // contestInfo is a nullable value type, so when the reply leaves it empty the account
            // keeps its existing contest info.
            if (data.contestInfo != null)
            {
                GameData.Account.contestInfo = data.contestInfo.Value;
            }
        }
    }
}
