/*
 * Fetches the new messages for one family id as a list of strings; OnResponse keeps nothing, so
 * newMsgList is available only through ReceiveData.
 */
namespace Packet
{
    public class FamilyGetMsg : Packet<FamilyGetMsg.SendData, FamilyGetMsg.ReceiveData>
    {
        public FamilyGetMsg(string familyId)
            : base(useBusyCursor: true, sendData: new SendData { familyId = familyId })
        { }

        protected override void OnResponse(ReceiveData data)
        { }

        public class SendData : SendDataBase
        {
            public string familyId;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public System.Collections.Generic.List<string> newMsgList;
        }
    }
}
