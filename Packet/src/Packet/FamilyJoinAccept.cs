/*
 * Answers one pending join request: joinMemberId names the applicant within familyId, and accept
 * carries the decision. The reply is empty, and OnResponse changes no local state.
 */
namespace Packet
{
    public class FamilyJoinAccept : Packet<FamilyJoinAccept.SendData, FamilyJoinAccept.ReceiveData>
    {
        public FamilyJoinAccept(string familyId, string joinMemberId, bool accept)
            : base(useBusyCursor: true, sendData: new SendData { familyId = familyId, joinMemberId = joinMemberId, accept = accept })
        { }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
            public string familyId;
            public string joinMemberId;
            public bool accept;
        }

        public class ReceiveData : ReceiveDataBase
        {
        }
    }
}
