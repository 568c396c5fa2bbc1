/*
 * Sends a clear-count charge request for one single-mode stage, given by chapter, npc and stage
 * number. The reply replaces both clear-count maps in GameData. The asset delta is applied with no
 * null check, logged as SingleAutoRefresh, so the reply must include assetDeltaInfo.
 */
using System.Collections.Generic;

namespace Packet
{
    public class SingleModeClearCountCharge : Packet<SingleModeClearCountCharge.SendData, SingleModeClearCountCharge.ReceiveData>
    {
        public SingleModeClearCountCharge(int chapterIdx, int npcIdx, int stageNum) : base(association: true, sendData: new SendData
        {
            chapterIdx = chapterIdx, npcIdx = npcIdx, stageNum = stageNum
        }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            GameData.SingleModeClearCountInfo = data.singleModeClearCountInfo;
            GameData.SingleModeClearCountResetCountInfo = data.singleModeClearCountResetCountInfo;

            GameData.Account.ApplyAssetDeltaInfo(data.assetDeltaInfo, GetUseType.SingleAutoRefresh);
        }

        public class SendData : SendDataBase
        {
            public int chapterIdx;
            public int npcIdx;
            public int stageNum;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public Dictionary<string, int> singleModeClearCountInfo;
            public Dictionary<string, int> singleModeClearCountResetCountInfo;
            public AssetDeltaInfo assetDeltaInfo;
        }
    }
}
