/*
 * Buys event shop stock entries, given as a list of stock ids for one event. The cached event info
 * is replaced with the server's copy when the response carries any.
 */
using System.Collections.Generic;

namespace Packet
{
    public class EventItemPurchase : Packet<EventItemPurchase.SendData, EventItemPurchase.ReceiveData>
    {
        public EventItemPurchase(List<string> stockIds, string eventId)
            : base(useBusyCursor: true, sendData: new SendData { stockIds = stockIds, eventId = eventId })
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            // A null or empty eventInfos leaves the cached event state untouched; the returned
            // rewards are not applied here.
            if (!data.eventInfos.IsNullOrEmpty())
            {
                GameData.EventInfo.UpdateEventInfo(data.eventInfos);
            }
        }

        public class SendData : SendDataBase
        {
            public string eventId;
            public List<string> stockIds;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<CReward> rewards;
            public List<SEventInfo> eventInfos;
        }
    }
}
