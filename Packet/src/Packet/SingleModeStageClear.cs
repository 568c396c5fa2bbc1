/*
 * Reports a played single-mode stage as cleared, with fan count, costumes, play duration and a
 * test flag. The reply replaces the character's score map and can carry an event update. The
 * handler logs the clear. When the stage had not been cleared before this reply, it also sends
 * first-clear analytics with the player's level and currencies.
 */
using System.Collections.Generic;

namespace Packet
{
    using SendData = SingleModeStageClear.SendData;
    using ReceiveData = SingleModeStageClear.ReceiveData;

    public class SingleModeStageClear : Packet<SendData, ReceiveData>
    {
        /// <summary>
        /// durationSec is read when the packet is built; OnResponse calls
        /// GameData.GetContentsDurationInSecs again for its log, so the two values can differ.
        /// </summary>
        public SingleModeStageClear(int chapterIdx, int npcIdx, int stageNum, int fanCnt, List<string> costumes, bool forTest = false) : base(
            association: true,
            sendData: new SendData()
            {
                chapterIdx = chapterIdx,
                npcIdx = npcIdx,
                stageNum = stageNum,
                fanCnt = fanCnt,
                forTest = forTest,
                durationSec = GameData.GetContentsDurationInSecs(),
                costumes = costumes
            }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            #region WAG
            // Logs the fan count that was sent, not a server score, and runs before the score map
            // is replaced.
            PhoneInterface.logProvider.LogStageClear(sendData.chapterIdx, sendData.npcIdx, sendData.stageNum
                , sendData.fanCnt, data.rewards, false, GameData.GetContentsDurationInSecs());
            PhoneInterface.logProvider.SetCurrentChapter(GameData.Character.GetCurrentSingleModeChapterIdx());
            #endregion

            // Evaluated against the score map as it stood before this reply, because the next line
            // replaces that map.
            bool isFirstClear = !GameData.Character.IsClearSingleModeStage(sendData.chapterIdx, sendData.npcIdx, sendData.stageNum);

            GameData.Character.singleModeScoreMap = data.singleModeScoreMap;

            if (data.@event != null)
            {
                GameData.EventInfo.UpdateEventInfo(new List<SEventInfo> { data.@event });
            }

            // Packs the indices into one stage code: chapter 2, npc 3, stage 5 gives 20305.
            int stage = sendData.chapterIdx * 10000 + sendData.npcIdx * 100 + sendData.stageNum;

            // Read after the score map was replaced, so it uses the reply's data rather than the
            // fan count that was sent.
            int fanCnt = GameData.Character.GetSingleModeGetScore(sendData.chapterIdx, sendData.npcIdx, sendData.stageNum);
            PhoneInterface.analyzerProvider.WorldTourStage(GA.WorldTourStageAction.Clear, stage, fanCnt);

            if (isFirstClear)
            {
                // Total number of score-map entries summed over every owned character, sent with
                // the first-clear event.
                int onFireChapter = 0;
                foreach (var myCharacter in GameData.MyCharacters)
                {
                    onFireChapter += myCharacter.singleModeScoreMap.Count;
                }

                PhoneInterface.analyzerProvider.WorldTourFirstClear(GA.WorldTourFirstClearAction.FirstClear, stage,
                    onFireChapter);
                PhoneInterface.analyzerProvider.WorldTourFirstClear(GA.WorldTourFirstClearAction.Level, stage,
                    GameData.Account.GetLev());
                PhoneInterface.analyzerProvider.WorldTourFirstClear(GA.WorldTourFirstClearAction.Money, stage,
                    GameData.Account.money);
                PhoneInterface.analyzerProvider.WorldTourFirstClear(GA.WorldTourFirstClearAction.Gem, stage,
                    GameData.Account.gem);
                PhoneInterface.analyzerProvider.WorldTourFirstClear(GA.WorldTourFirstClearAction.PtMoney, stage,
                    GameData.Account.ptMoney);
                PhoneInterface.analyzerProvider.WorldTourFirstClear(GA.WorldTourFirstClearAction.CtMoney, stage,
                    GameData.Account.ctMoney);
                PhoneInterface.analyzerProvider.WorldTourFirstClear(GA.WorldTourFirstClearAction.AdMoney, stage,
                    GameData.Account.adMoney);
            }
        }

        public class SendData : SendDataBase
        {
            public int chapterIdx;
            public int npcIdx;
            public int stageNum;
            public int fanCnt;
            public bool forTest;
            public int durationSec;
            public List<string> costumes;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public Dictionary<int, int> singleModeScoreMap;
            public List<CReward> rewards;
            public SEventInfo @event;
        }
    }
}
