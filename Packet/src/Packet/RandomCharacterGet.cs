/*
 * Requests one random CFriend record with an empty request body; OnResponse does not store the
 * reply.
 */
namespace Packet
{
    public class RandomCharacterGet : Packet<RandomCharacterGet.SendData, RandomCharacterGet.ReceiveData>
    {
        public RandomCharacterGet() : base(association: false, sendData: new SendData(), encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
        }

        public class ReceiveData : ReceiveDataBase
        {
            public CFriend friend;
        }
    }
}
