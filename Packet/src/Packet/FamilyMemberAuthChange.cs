/*
 * Changes a member's authority within a family, with the up flag choosing the direction of the
 * change. The empty reply leaves local member data untouched in OnResponse.
 */
namespace Packet
{
    public class FamilyMemberAuthChange : Packet<FamilyMemberAuthChange.SendData, FamilyMemberAuthChange.ReceiveData>
    {
        public FamilyMemberAuthChange(string familyId, string memberId, bool up)
            : base(useBusyCursor: true, sendData: new SendData { familyId = familyId, memberId = memberId, up = up })
        { }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
            public string familyId;
            public string memberId;
            public bool up;
        }

        public class ReceiveData : ReceiveDataBase
        {
        }
    }
}
