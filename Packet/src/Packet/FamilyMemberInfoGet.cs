/*
 * Fetches only the member map of one family id, keyed by string, without the family record itself.
 * OnResponse keeps nothing, so the map is read from ReceiveData.
 */
using System.Collections.Generic;

namespace Packet
{
    public class FamilyMemberInfoGet : Packet<FamilyMemberInfoGet.SendData, FamilyMemberInfoGet.ReceiveData>
    {
        public FamilyMemberInfoGet(string familyId)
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
            public Dictionary<string, CFamilyMember> memberMap;
        }
    }
}
