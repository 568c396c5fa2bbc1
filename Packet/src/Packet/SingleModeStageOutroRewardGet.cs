/*
 * Claims the outro reward of one single-mode stage. The reply's score map replaces the current
 * character's map wholesale, so local entries missing from the reply are dropped. The rewards list
 * in the reply is not applied by this handler.
 */
using System.Collections.Generic;

namespace Packet
{
    using SendData = SingleModeStageOutroRewardGet.SendData;
    using ReceiveData = SingleModeStageOutroRewardGet.ReceiveData;

    public class SingleModeStageOutroRewardGet : Packet<SendData, ReceiveData>
    {
        public SingleModeStageOutroRewardGet(int chapterIdx, int npcIdx, int stageNum) : base(
            association: true,
            sendData: new SendData()
            {
                chapterIdx = chapterIdx,
                npcIdx = npcIdx,
                stageNum = stageNum
            }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            GameData.Character.singleModeScoreMap = data.singleModeScoreMap;
        }

        public class SendData : SendDataBase
        {
            public int chapterIdx;
            public int npcIdx;
            public int stageNum;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public Dictionary<int, int> singleModeScoreMap;
            public List<CReward> rewards;
        }
    }
}
