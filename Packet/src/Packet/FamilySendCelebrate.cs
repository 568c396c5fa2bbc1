/*
 * Sends a celebration for a boast of the given type to the recipient id in to, within a family.
 * Unlike FamilySendBoast, no resend time is set, and the returned reward is not applied.
 */
namespace Packet
{
    public class FamilySendCelebrate : Packet<FamilySendCelebrate.SendData, FamilySendCelebrate.ReceiveData>
    {
        public FamilySendCelebrate(string familyId, BoastType boastType, string to)
            : base(useBusyCursor: true, sendData: new SendData { familyId = familyId, boastType = boastType, to = to })
        { }

        protected override void OnResponse(ReceiveData data)
        { }

        public class SendData : SendDataBase
        {
            public string familyId;
            public BoastType boastType;
            public string to;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public CReward reward;
        }
    }
}
