/*
 * Sends roulette item rId to account toAccountId, then stores the updated roulette inventory and
 * records the send.
 */
namespace Packet
{
    public class FriendRoulettePresent : Packet<FriendRoulettePresent.SendData, FriendRoulettePresent.ReceiveData>
    {
        public FriendRoulettePresent(string rId, string toAccountId)
            : base(useBusyCursor: true, sendData: new SendData { rId = rId, toAccountId = toAccountId })
        { }

        protected override void OnResponse(ReceiveData data)
        {
            GameData.Account.rouletteInfo = data.rouletteInfo;

            // This local shadows the inherited sendData and is read from the response's __sendData
            // instead, and it supplies both ids used below.
            var sendData = data.__sendData as SendData;

            // Logging happens in GetFriendById's callback, which receives the friend object; the
            // analytics call below does not depend on that callback.
            GameData.GetFriendById(sendData.toAccountId, (f) =>
            {
                PhoneInterface.logProvider.LogRouletteSend(f, sendData.rId);
            });

            PhoneInterface.analyzerProvider.Roulette(GA.RouletteAction.Send, GA.PackOrOne.One);
        }

        public class SendData : SendDataBase
        {
            public string rId;
            public string toAccountId;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public CMessengerTalkElem elem;
            public CRouletteInventory rouletteInfo;
        }
    }
}
