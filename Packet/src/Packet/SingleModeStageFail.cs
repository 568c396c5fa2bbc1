/*
 * Reports a failed or user-interrupted single-mode stage with its play duration, which is read
 * when the packet is built. The reply replaces the clear-count map. The handler then logs the
 * failure and sends a Fail analytics event with the packed stage code and a fan count of 0.
 */
using System.Collections.Generic;

namespace Packet
{
    using SendData = SingleModeStageFail.SendData;
    using ReceiveData = SingleModeStageFail.ReceiveData;

    public class SingleModeStageFail : Packet<SendData, ReceiveData>
    {
        public SingleModeStageFail(int chapterIdx, int npcIdx, int stageNum, bool userInterrupted) : base(
            association: true,
            sendData: new SendData()
            {
                chapterIdx = chapterIdx,
                npcIdx = npcIdx,
                stageNum = stageNum,
                durationSec = GameData.GetContentsDurationInSecs(),
                userInterrupted = userInterrupted
            }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            GameData.SingleModeClearCountInfo = data.singleModeClearCountInfo;
            
            #region WAG
            PhoneInterface.logProvider.LogStageFail(sendData.chapterIdx, sendData.npcIdx, sendData.stageNum);

            // The stage code is chapter*10000 + npc*100 + stage, e.g. 1, 2, 3 gives 10203.
            PhoneInterface.analyzerProvider.WorldTourStage(GA.WorldTourStageAction.Fail, sendData.chapterIdx * 10000 + sendData.npcIdx * 100 + sendData.stageNum, 0);
            #endregion
        }

        public class SendData : SendDataBase
        {
            public int chapterIdx;
            public int npcIdx;
            public int stageNum;
            public int durationSec;
            public bool userInterrupted;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public Dictionary<string, int> singleModeClearCountInfo;
        }
    }
}
