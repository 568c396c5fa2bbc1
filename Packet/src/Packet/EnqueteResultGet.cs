/*
 * Requests survey results with an empty request body; OnResponse updates no shared state, so the
 * returned rankMap is read only through ReceiveData.
 */
namespace Packet
{
    public class EnqueteResultGet : Packet<EnqueteResultGet.SendData, EnqueteResultGet.ReceiveData>
    {
        public EnqueteResultGet()
            : base(useBusyCursor: false, sendData: new SendData())
        { }

        protected override void OnResponse(ReceiveData data)
        { }

        public class SendData : SendDataBase
        {
        }

        public class ReceiveData : ReceiveDataBase
        {
            public System.Collections.Generic.Dictionary<int, int> rankMap;
        }
    }
}
