/*
 * Claims a roulette reward given two reward ids and a tutorial flag. The reply carries the chosen
 * roulette result and the reward, but OnResponse only records one analytics event marked as a
 * single receive. The GA alias pins GA to the global type inside namespace Packet.
 */
using UnityEngine;

namespace Packet
{
    using SendData = RouletteRewardGet.SendData;
    using ReceiveData = RouletteRewardGet.ReceiveData;
    using GA = global::GA;

    public class RouletteRewardGet : Packet<SendData, ReceiveData>
    {
        public RouletteRewardGet(string messengerRewardId, string rIdForSendReward, bool isTutorial)
            : base(
                association: true,
                sendData: new SendData
                {
                    messengerRewardId = messengerRewardId,
                    rIdForSendReward = rIdForSendReward,
                    isTutorial = isTutorial
                }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            PhoneInterface.analyzerProvider.Roulette(GA.RouletteAction.Receive, global::GA.PackOrOne.One);
        }

        public class SendData : SendDataBase
        {
            public string messengerRewardId;
            public string rIdForSendReward;
            public bool isTutorial;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public int choosedRouletteResult;
            public CReward reward;
        }
    }
}
