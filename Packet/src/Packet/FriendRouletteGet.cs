/*
 * Fetches the friend roulette state and replaces the account's roulette inventory with the
 * server's copy.
 */
using System.Collections.Generic;

namespace Packet
{
    public class FriendRouletteGet : Packet<FriendRouletteGet.SendData, FriendRouletteGet.ReceiveData>
    {
        public FriendRouletteGet()
            : base(sendData: new SendData())
        { }

        protected override void OnResponse(ReceiveData data)
        {
            // Assigned without a check, so a null rouletteInfo in the reply clears the cached
            // value.
            GameData.Account.rouletteInfo = data.rouletteInfo;

            // Logging and the analytics event (Receive, Pack) happen only when at least one reward
            // came back.
            if (!data.rewards.IsNullOrEmpty())
            {
                PhoneInterface.logProvider.LogRouletteGet(data.rewards);
                PhoneInterface.analyzerProvider.Roulette(GA.RouletteAction.Receive, GA.PackOrOne.Pack);
            }
        }

        public class SendData : SendDataBase
        {
        }

        public class ReceiveData : ReceiveDataBase
        {
            public CRouletteInventory rouletteInfo;
            public List<CReward> rewards;
        }
    }
}
