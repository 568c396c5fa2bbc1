/*
 * Fetches a family record and its members for one family id, with the members in memberMap keyed
 * by string. OnResponse stores nothing, so both are read from ReceiveData.
 */
using System.Collections.Generic;

namespace Packet
{
    public class FamilyInfoGet : Packet<FamilyInfoGet.SendData, FamilyInfoGet.ReceiveData>
    {
        public FamilyInfoGet(string familyId)
            : base(useBusyCursor: true, sendData: new SendData { familyId = familyId })
        { }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
            public string familyId;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public CFamily family;
            public Dictionary<string, CFamilyMember> memberMap;
        }
    }
}
