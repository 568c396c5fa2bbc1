/*
 * Claims a quiz event reward by type and event id, then refreshes the cached event info and logs
 * the rewards.
 */
using System.Collections.Generic;

namespace Packet
{
    public class EventRewardGet : Packet<EventRewardGet.SendData, EventRewardGet.ReceiveData>
    {
        public EventRewardGet(QuizEventType type, string eventId)
            : base(useBusyCursor: false, sendData: new SendData { type = type, eventId = eventId })
        { }

        protected override void OnResponse(ReceiveData data)
        {
            if (!data.eventInfos.IsNullOrEmpty())
            {
                GameData.EventInfo.UpdateEventInfo(data.eventInfos);
            }

            // The logged index comes from the server's rewardIdx, not from the request. Logging is
            // skipped when rewardIdx is -1 or lower or when rewards is empty. For example,
            // rewardIdx 0 with two rewards is logged, and rewardIdx -1 is not.
            if (!data.rewards.IsNullOrEmpty() && data.rewardIdx > -1)
            {
                PhoneInterface.logProvider.LogEventRewardGet(sendData.eventId, data.rewardIdx, data.rewards);
            }
        }

        public class SendData : SendDataBase
        {
            public QuizEventType type;
            public string eventId;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<CReward> rewards;
            public List<SEventInfo> eventInfos;
            public int rewardIdx;
        }
    }
}
