/*
 * Fetches recommended families, passing the refresh flag to the server unchanged. The returned
 * families list is not stored by OnResponse and stays in ReceiveData.
 */
using System.Collections.Generic;

namespace Packet
{
    public class FamilyRecommandListGet : Packet<FamilyRecommandListGet.SendData, FamilyRecommandListGet.ReceiveData>
    {
        public FamilyRecommandListGet(bool refresh)
            : base(useBusyCursor: true, sendData: new SendData { refresh = refresh })
        { }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
            public bool refresh;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<CFamily> families;
        }
    }
}
