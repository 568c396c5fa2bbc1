/*
 * Packets for quiz events: buying a reward box set, fetching contest and pictorial quiz data,
 * sending a quiz result and buying a ticket. Handlers merge any returned event infos into
 * GameData.EventInfo, and the ticket purchase also applies an asset delta to the account. Null or
 * empty event lists are skipped, so event state is only touched when the server sends updates.
 */
using System.Collections.Generic;

namespace Packet
{
    public class QuizEventBoxPurchase : Packet<QuizEventBoxPurchase.SendData, QuizEventBoxPurchase.ReceiveData>
    {
        /// <summary>
        /// sendData keeps eventId and setIdx so OnResponse can log the rewards against the same
        /// event and set.
        /// </summary>
        public QuizEventBoxPurchase(string eventId, int setIdx) : base(association: true,
            sendData: new SendData { eventId = eventId, setIdx = setIdx }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            if (!data.eventInfos.IsNullOrEmpty())
            {
                GameData.EventInfo.UpdateEventInfo(data.eventInfos);
            }
            // Rewards are only logged when present; the reward list itself is not applied to
            // account assets in this handler.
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

    /// <summary>
    /// This packet and the pictorial quiz one only fetch quiz data; their handlers store nothing.
    /// </summary>
    public class QuizEventContestDataGet : Packet<QuizEventContestDataGet.SendData, QuizEventContestDataGet.ReceiveData>
    {
        public QuizEventContestDataGet() : base(association: false, sendData: new SendData(), encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
        }

        public class ReceiveData : ReceiveDataBase
        {
            public ContestEventQuizData quizData;
        }
    }

    public class QuizEventPictorialDataGet : Packet<QuizEventPictorialDataGet.SendData, QuizEventPictorialDataGet.ReceiveData>
    {
        public QuizEventPictorialDataGet() : base(association: false, sendData: new SendData(), encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
        }

        public class ReceiveData : ReceiveDataBase
        {
            public PictorialEventQuizData quizData;
        }
    }

    public class QuizEventSelect : Packet<QuizEventSelect.SendData, QuizEventSelect.ReceiveData>
    {
        /// <summary>
        /// success is sent exactly as the caller passes it; any event infos in the reply are
        /// merged.
        /// </summary>
        public QuizEventSelect(string eventId, bool success) : base(association: false,
            sendData: new SendData { eventId = eventId, success = success }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            if (!data.eventInfos.IsNullOrEmpty())
            {
                GameData.EventInfo.UpdateEventInfo(data.eventInfos);
            }
        }

        public class SendData : SendDataBase
        {
            public string eventId;
            public bool success;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<SEventInfo> eventInfos;
        }
    }

    public class QuizEventTicketPurchase : Packet<QuizEventTicketPurchase.SendData, QuizEventTicketPurchase.ReceiveData>
    {
        public QuizEventTicketPurchase(string eventId) : base(association: false,
            sendData: new SendData { eventId = eventId }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            // assetDeltaInfo itself must be present in the reply; only a null or empty deltaInfo
            // skips the asset update.
            if (!data.assetDeltaInfo.deltaInfo.IsNullOrEmpty())
            {
                GameData.Account.ApplyAssetDeltaInfo(data.assetDeltaInfo, GetUseType.QuizEventTicketPurchase);
            }
            if (!data.eventInfos.IsNullOrEmpty())
            {
                GameData.EventInfo.UpdateEventInfo(data.eventInfos);
            }
        }

        public class SendData : SendDataBase
        {
            public string eventId;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public AssetDeltaInfo assetDeltaInfo;
            public List<SEventInfo> eventInfos;
        }
    }
}
