/*
 * Sends the local user's account id, read from the auth provider when the packet is constructed;
 * the reply has no fields and OnResponse changes nothing.
 */
namespace Packet
{
    public class Reregister : Packet<Reregister.SendData, Reregister.ReceiveData>
    {
        public Reregister() : base(association: true, 
            sendData: new SendData
            {
                accountId = PhoneInterface.authProvider.localUser.GetAccountId()
            }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
            public string accountId;
        }

        public class ReceiveData : ReceiveDataBase
        {
        }
    }
}
