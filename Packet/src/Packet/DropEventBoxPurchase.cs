/*
 * Buys from an event drop box. The constructor packs the event id and set index. Once the server
 * answers, OnResponse replaces the cached event info and logs the rewards under the event id and
 * set index read back from sendData.
 */
using System.Collections.Generic;

namespace Packet
{
    public class DropEventBoxPurchase : Packet<DropEventBoxPurchase.SendData, DropEventBoxPurchase.ReceiveData>
    {
        public DropEventBoxPurchase(string eventId, int setIdx)
            : base(useBusyCursor: true, sendData: new SendData { eventId = eventId, setIdx = setIdx })
        { }

        protected override void OnResponse(ReceiveData data)
        {
            if (!data.eventInfos.IsNullOrEmpty())
            {
                GameData.EventInfo.UpdateEventInfo(data.eventInfos);
            }

            // Rewards are logged only when the list is neither null nor empty.
            if (!data.rewards.IsNullOrEmpty())
            {
                PhoneInterface.logProvider.LogEventRewardGet(sendData.eventId, sendData.setIdx, data.rewards);
            }
        }

        public class SendData : SendDataBase
        {
            public string eventId;
            public int setIdx;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<CReward> rewards;
            public List<SEventInfo> eventInfos;
        }
    }
}
