/*
 * Removes the given member from the given family. The reply is empty, and OnResponse does not
 * touch any cached member list or family record.
 */
namespace Packet
{
    public class FamilyMemberKick : Packet<FamilyMemberKick.SendData, FamilyMemberKick.ReceiveData>
    {
        public FamilyMemberKick(string familyId, string memberId)
            : base(useBusyCursor: true, sendData: new SendData { familyId = familyId, memberId = memberId })
        { }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
            public string familyId;
            public string memberId;
        }

        public class ReceiveData : ReceiveDataBase
        {
        }
    }
}
