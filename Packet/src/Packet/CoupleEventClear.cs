/*
 * Reports clearing a couple event with the number of tokens gained, and refreshes event infos from
 * the reply.
 */
using System.Collections.Generic;

namespace Packet {
    public class CoupleEventClear : Packet<CoupleEventClear.SendData, CoupleEventClear.ReceiveData> {
        public CoupleEventClear(string eventId, int getTokenCnt) : base(false, new SendData() { 
                eventId = eventId,
                getTokenCnt = getTokenCnt
        }, false, true) { }
        protected override void OnResponse(ReceiveData data)
        {
            // A null or empty list leaves the stored event infos as they are, and the rewards list
            // is not applied here.
            if (data.eventInfos.IsNullOrEmpty() == false)
                GameData.EventInfo.UpdateEventInfo(data.eventInfos);
        }

        public class SendData : SendDataBase
        {
            public string eventId;
            public int getTokenCnt;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<SEventInfo> eventInfos;
            public List<CReward> rewards;
        }
    }
}
