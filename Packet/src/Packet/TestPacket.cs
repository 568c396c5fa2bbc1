/*
 * Sends an empty request whose reply may carry a reward list; OnResponse does nothing with it.
 */
using System.Collections.Generic;

namespace Packet
{
    public class TestPacket : Packet<TestPacket.SendData, TestPacket.ReceiveData>
    {
        public TestPacket() : base(association: true, sendData: new SendData(), encrypt: false)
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
            public List<CReward> rewards;
        }

    }
}
