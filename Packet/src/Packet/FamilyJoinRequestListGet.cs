/*
 * Fetches the join requests of one family as CFriend entries in rList; OnResponse stores nothing,
 * so callers read the list from ReceiveData.
 */
using System.Collections.Generic;

namespace Packet
{
    public class FamilyJoinRequestListGet : Packet<FamilyJoinRequestListGet.SendData, FamilyJoinRequestListGet.ReceiveData>
    {
        public FamilyJoinRequestListGet(string familyId)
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
            public List<CFriend> rList;
        }
    }
}
