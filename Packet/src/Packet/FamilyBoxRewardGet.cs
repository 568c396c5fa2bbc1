/*
 * Claims the family box reward with an empty request; OnResponse changes no local state, so the
 * returned reward is reachable only through ReceiveData.
 */
namespace Packet
{
    public class FamilyBoxRewardGet : Packet<FamilyBoxRewardGet.SendData, FamilyBoxRewardGet.ReceiveData>
    {
        public FamilyBoxRewardGet()
            : base(useBusyCursor: true, sendData: new SendData())
        { }

        protected override void OnResponse(ReceiveData data)
        { }

        public class SendData : SendDataBase
        {
        }

        public class ReceiveData : ReceiveDataBase
        {
            public CReward reward;
        }
    }
}
