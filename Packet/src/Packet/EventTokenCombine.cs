/*
 * Combines an event token, named by token id, within one event. The response's event infos replace
 * the cached event state, and its rewards list is not applied here.
 */
namespace Packet
{
    public class EventTokenCombine : Packet<EventTokenCombine.SendData, EventTokenCombine.ReceiveData>
    {
        public EventTokenCombine(string eventId, string tokenId)
            : base(useBusyCursor: false, sendData: new SendData { eventId = eventId, tokenId = tokenId })
        { }

        protected override void OnResponse(ReceiveData data)
        {
            // Skipped when eventInfos is null or empty, so a reply without them keeps the old
            // state.
            if (!data.eventInfos.IsNullOrEmpty())
            {
                GameData.EventInfo.UpdateEventInfo(data.eventInfos);
            }
        }

        public class SendData : SendDataBase
        {
            public string eventId;
            public string tokenId;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public System.Collections.Generic.List<CReward> rewards;
            public System.Collections.Generic.List<SEventInfo> eventInfos;
        }
    }
}
