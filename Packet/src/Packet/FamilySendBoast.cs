/*
 * Posts a boast message of a given BoastType to a family.
 */
namespace Packet
{
    public class FamilySendBoast : Packet<FamilySendBoast.SendData, FamilySendBoast.ReceiveData>
    {
        public FamilySendBoast(string familyId, BoastType boastType, string msg)
            : base(useBusyCursor: true, sendData: new SendData { familyId = familyId, boastType = boastType, msg = msg })
        { }

        protected override void OnResponse(ReceiveData data)
        {
            // Once a response arrives, the resend time for this boast type is set to the value
            // Util.GetNextDtmFromFixedHour gives for the configured daily init hour. The returned
            // reward is not applied here.
            FamilyManager.SetFamilyBoastReSendTime(sendData.boastType, Util.GetNextDtmFromFixedHour(Def.generalDefinition.dailyInitHour));
        }

        public class SendData : SendDataBase
        {
            public string familyId;
            public BoastType boastType;
            public string msg;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public CReward reward;
        }
    }
}
