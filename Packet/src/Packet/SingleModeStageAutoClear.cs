/*
 * Auto-clears a single-mode stage cnt times and applies the reply: energy, clear counts and an
 * optional event update. It then logs one stage clear per reward list. It also raises the per-day
 * play counter once per clear, under the same wpc keys that SingleModeStageEnter uses.
 */
using System;
using System.Collections.Generic;

namespace Packet
{
    public class SingleModeStageAutoClear : Packet<SingleModeStageAutoClear.SendData,
        SingleModeStageAutoClear.ReceiveData>
    {
        public SingleModeStageAutoClear(int chapterIdx, int npcIdx, int stageNum, int cnt) : base(association: true,
            sendData: new SendData
            {
                chapterIdx = chapterIdx,
                npcIdx = npcIdx,
                stageNum = stageNum,
                cnt = cnt
            }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            // Energy is set from the server's value and timestamp under the single-mode energy use
            // type.
            GameData.Account.energy.SetValueAndUpdateTimeForMinus(data.energy.value, data.energy.lastUpdate, EnergyUseType.Single);
            GameData.SingleModeClearCountInfo = data.singleModeClearCountInfo;

            // fanCnt comes from the current character's score map by stage key, so the stage must
            // already have an entry there; the same value goes into every log and analytics call
            // below.
            int stagePK = CSingleModeDefinition.GetStagePK(sendData.chapterIdx, sendData.npcIdx, sendData.stageNum);
            int fanCnt = GameData.Character.singleModeScoreMap[stagePK];

            if (data.@event != null)
            {
                GameData.EventInfo.UpdateEventInfo(new List<SEventInfo> { data.@event });
            }

            #region WAG
            // One log per inner reward list in rewards, marked as auto with a duration of 0.
            foreach (var reward in data.rewards)
            {
                PhoneInterface.logProvider.LogStageClear(sendData.chapterIdx, sendData.npcIdx, sendData.stageNum
                    , fanCnt, reward, isAuto: true, durationSecs: 0);
            }

            // Same reset scheme as the entry packet: a zero count for today's day number wipes
            // wpc1..wpc31 before counting.
            int countToday = UserPrefs.GetInt("wpc" + DateTime.Now.Day, 0);
            if (countToday == 0)
            {
                for (int i = 1; i <= 31; ++i)
                {
                    UserPrefs.DeleteKey("wpc" + i);
                }
            }

            // Each clear counts as one play. Example: cnt 3 with wpc stored as 4 reports plays 5,
            // 6 and 7 and stores 7. The stage code packs the indices, e.g. chapter 2, npc 3, stage
            // 5 gives 20305, and is the same on every pass.
            for (int i = 0; i < sendData.cnt; ++i)
            {
                countToday++;
                PhoneInterface.analyzerProvider.WorldTour(GA.WorldTourAction.Play,
                    countToday);
                int stage = sendData.chapterIdx * 10000 + sendData.npcIdx * 100 + sendData.stageNum;
                PhoneInterface.analyzerProvider.WorldTourStage(GA.WorldTourStageAction.AutoClear, stage, fanCnt);
            }

            UserPrefs.SetInt("wpc" + DateTime.Now.Day, countToday);
            #endregion
        }

        public class SendData : SendDataBase
        {
            public int chapterIdx;
            public int npcIdx;
            public int stageNum;
            // 클리어 횟수
            public int cnt;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<List<CReward>> rewards;
            public TimeBaseIncreaser energy;
            public Dictionary<string, int> singleModeClearCountInfo;
            public SEventInfo @event;
        }
    }
}
