/*
 * Claims a survey reward of the given RewardType; OnResponse changes no game data, so the returned
 * CReward is reachable only through ReceiveData.
 */
namespace Packet
{
    public class EnqueteRewardGet : Packet<EnqueteRewardGet.SendData, EnqueteRewardGet.ReceiveData>
    {
        public EnqueteRewardGet(RewardType type)
            : base(useBusyCursor: false, sendData: new SendData { type = type })
        { }

        protected override void OnResponse(ReceiveData data)
        { }

        public class SendData : SendDataBase
        {
            public RewardType type;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public CReward reward;
        }
    }
}
