/*
 * Buys the hot deal named by defKey and replaces the account's purchasedHotdeal list with the
 * server's copy.
 */
using System.Collections.Generic;

namespace Packet
{
    public class HotDealPurchase : Packet<HotDealPurchase.SendData, HotDealPurchase.ReceiveData>
    {
        public HotDealPurchase(string defKey)
            : base(useBusyCursor: false, sendData: new SendData { defKey = defKey })
        { }

        protected override void OnResponse(ReceiveData data)
        {
            // The list is replaced wholesale, even with null, and the rewards list is not applied
            // here.
            GameData.Account.purchasedHotdeal = data.purchasedHotdeal;
        }

        public class SendData : SendDataBase
        {
            public string defKey;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<CReward> rewards;
            public List<string> purchasedHotdeal;
        }
    }
}
