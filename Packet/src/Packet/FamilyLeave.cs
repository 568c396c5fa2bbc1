/*
 * Leaves the family without sending any id; both request and reply are empty, and OnResponse
 * changes no local state.
 */
namespace Packet
{
    public class FamilyLeave : Packet<FamilyLeave.SendData, FamilyLeave.ReceiveData>
    {
        public FamilyLeave()
            : base(useBusyCursor: true, sendData: new SendData())
        { }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
        }

        public class ReceiveData : ReceiveDataBase
        {
        }
    }
}
