/*
 * Claims a chapter's star reward by reward index, marks that reward's state on the current
 * character, and logs the rewards when the reply has any.
 */
using System.Collections.Generic;

namespace Packet
{
    using SendData = SingleStarRewardGet.SendData;
    using ReceiveData = SingleStarRewardGet.ReceiveData;

    public class SingleStarRewardGet : Packet<SendData, ReceiveData>
    {
        public SingleStarRewardGet(int chapterIdx, int rewardIdx) : base(
            association: true,
            sendData: new SendData
            {
                chapterIdx = chapterIdx, rewardIdx = rewardIdx
            }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            // Reads the request back from the reply's __sendData, hiding the inherited sendData
            // with a local; the as-cast gives null if __sendData is not this packet's SendData.
            var sendData = data.__sendData as SendData;
            // The state is set before logging and whether or not any rewards came back.
            GameData.Character.SetSingleStarRewardState(sendData.chapterIdx, sendData.rewardIdx);

            if (!data.rewards.IsNullOrEmpty())
            {
                PhoneInterface.logProvider.LogSingleStarRewardGet(sendData.chapterIdx, sendData.rewardIdx,
                    data.rewards);
            }
        }

        public class SendData : SendDataBase
        {
            public int chapterIdx;
            public int rewardIdx;
        }

        public class ReceiveData: ReceiveDataBase
        {
            public List<CReward> rewards;
        }
    }
}
