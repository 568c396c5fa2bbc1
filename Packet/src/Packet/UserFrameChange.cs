/*
 * Request to change the user's frame; the constructor writes the new frameId into account data
 * immediately, before the server replies, and the response handler does nothing.
 */
namespace Packet
{
    public class UserFrameChange : Packet<UserFrameChange.SendData, UserFrameChange.ReceiveData>
    {
        public UserFrameChange(string frameId) : base(true, new SendData { frameId = frameId }, false, true) {
            GameData.Account.frameId = frameId;
        }        
        protected override void OnResponse(ReceiveData data) { }

        public class SendData : SendDataBase
        {
            public string frameId;
        }

        public class ReceiveData : ReceiveDataBase { }
    }
}
