/*
 * Asks to join the family with the given id. The server returns a join flag, and OnResponse does
 * not act on it.
 */
namespace Packet
{
    public class FamilyJoin : Packet<FamilyJoin.SendData, FamilyJoin.ReceiveData>
    {
        public FamilyJoin(string familyId)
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
            public bool join;
        }
    }
}
