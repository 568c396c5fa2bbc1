/*
 * Posts one text message to a family. The reply is empty, and OnResponse does not add the message
 * to any local list.
 */
namespace Packet
{
    public class FamilySendMsg : Packet<FamilySendMsg.SendData, FamilySendMsg.ReceiveData>
    {
        public FamilySendMsg(string familyId, string msg)
            : base(useBusyCursor: true, sendData: new SendData { familyId = familyId, msg = msg })
        { }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
            public string familyId;
            public string msg;
        }

        public class ReceiveData : ReceiveDataBase
        {
        }
    }
}
