/*
 * Enters a single-mode stage with the chosen costumes. The reply sets energy and the clear-count
 * map, then GameData.SetContentsStart is called; the clear and fail packets send
 * GameData.GetContentsDurationInSecs as their duration. Each entry also raises the per-day wpc
 * play counter used for analytics.
 */
using System;
using System.Collections.Generic;

namespace Packet
{
    using SendData = SingleModeStageEnter.SendData;
    using ReceiveData = SingleModeStageEnter.ReceiveData;

    public class SingleModeStageEnter : Packet<SendData, ReceiveData>
    {
        public SingleModeStageEnter(int chapterIdx, int npcIdx, int stageNum, List<string> costumes) : base(
            association: true, 
            sendData: new SendData
            {
                chapterIdx = chapterIdx,
                npcIdx = npcIdx,
                stageNum = stageNum,
                costumes = costumes
            }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            GameData.Account.energy.SetValueAndUpdateTimeForMinus(data.energy.value, data.energy.lastUpdate, EnergyUseType.Single);
            GameData.SingleModeClearCountInfo = data.singleModeClearCountInfo;

            GameData.SetContentsStart();

            #region WAG
            PhoneInterface.logProvider.LogStageEnter(sendData.chapterIdx, sendData.npcIdx, sendData.stageNum);

            // A counter per day of month under wpc1..wpc31, shared with SingleModeStageAutoClear;
            // a zero count for today wipes all 31 keys before counting. Example: on day 12 with
            // wpc12 at 2, play 3 is reported and 3 is stored.
            int countToday = UserPrefs.GetInt("wpc" + DateTime.Now.Day, 0);
            if (countToday == 0)
            {
                for (int i = 1; i <= 31; ++i)
                {
                    UserPrefs.DeleteKey("wpc" + i);
                }
            }

            PhoneInterface.analyzerProvider.WorldTour(GA.WorldTourAction.Play, ++countToday);
            
            UserPrefs.SetInt("wpc" + DateTime.Now.Day, countToday);
            #endregion
        }

        public class SendData : SendDataBase
        {
            public int chapterIdx;
            public int npcIdx;
            public int stageNum;
            public List<string> costumes;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public TimeBaseIncreaser energy;
            public Dictionary<string, int> singleModeClearCountInfo;
        }
    }
}
