/*
 * Request with no payload in either direction; its response handler does nothing.
 */
namespace Packet
{
    public class Unregister : Packet<Unregister.SendData, Unregister.ReceiveData>
    {
        public Unregister() : base(false, new SendData(), false, true) { }        
        protected override void OnResponse(ReceiveData data) { }
        
        public class SendData : SendDataBase { }
        public class ReceiveData : ReceiveDataBase { }
    }
}
