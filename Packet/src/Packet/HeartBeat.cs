/*
 * Sends an empty request and gets an empty reply; OnResponse does nothing, so nothing here reads
 * or changes game state.
 */
namespace Packet
{
    public class HeartBeat : Packet<HeartBeat.SendData, HeartBeat.ReceiveData>
    {
        public HeartBeat()
            : base(false, new SendData(), false, false)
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
