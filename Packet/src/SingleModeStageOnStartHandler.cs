/*
 * Handles the end of a single-mode stage run when the result is requested. OnClickShowResult gets
 * the total score and the fan-move count from the two delegates passed to the constructor, derives
 * the star count from the fan-move count, and reports a clear or a failure to the server. It then
 * opens the result panel, passing a callback that removes the calling panel from the UI stack.
 * Finally it stores the last played stage locally and sends four analytics events.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Firebase.Analytics;

public class SingleModeStageOnStartHandler
{
    /// <summary>
    /// Supplied by the caller; the fan-move solver receives the total score the first solver
    /// returned.
    /// </summary>
    public delegate int GetTotalScoreSolver();
    public delegate int GetFanMoveCntSolver(int totalScore);

    public SingleModeStagePrototype stage;
    public int chapterIdx;
    public int npcIdx;
    public int stageNum;
    public List<CostumeInfo> selectedCostumeList = new List<CostumeInfo>();

    TasteCatchStagePrototype tc;

    GetTotalScoreSolver GetTotalScore;
    GetFanMoveCntSolver GetFanMoveCnt;
    public SingleModeStageOnStartHandler(SingleModeStagePrototype stage, int chapterIdx, int npcIdx, int stageNum, List<CostumeInfo> selectedCostumeList, TasteCatchStagePrototype tc, GetTotalScoreSolver GetTotalScore, GetFanMoveCntSolver GetFanMoveCnt)
    {
        this.stage = stage;
        this.chapterIdx = chapterIdx;
        this.npcIdx = npcIdx;
        this.stageNum = stageNum;
        this.selectedCostumeList = selectedCostumeList;
        this.tc = tc;

        this.GetTotalScore = GetTotalScore;
        this.GetFanMoveCnt = GetFanMoveCnt;
    }

    public void OnClickShowResult(PanelContext curPanelContext)
    {
        int totalScore = GetTotalScore();
        int fanMoveCnt = GetFanMoveCnt(totalScore);

        // The star count comes from the fan-move count, not the raw total score.
        int getStarCnt = stage.GetRewardStarCntByScore(fanMoveCnt);

        OverlayIconManager.Instance.setDelayMissionCompleteShow = true;

        // The stage counts as cleared when the fan-move count reaches the first clear condition.
        if (stage.clear_cond[0] <= fanMoveCnt)
        {
            List<string> bestDresserCostumeIdList = null;
            // Best-dresser costume ids are collected only for a 3-star result; otherwise null is
            // sent.
            if (stage.GetRewardStarCntByScore(fanMoveCnt) == 3)
            {
                bestDresserCostumeIdList = Def.costumeDefinition.GetCostumeIdsForBestDresser(tc, selectedCostumeList);
            }

            new Packet.SingleModeStageClear(chapterIdx, npcIdx, stageNum, fanMoveCnt, bestDresserCostumeIdList).Send(
                (r) =>
                {
                    UI.Appear<SingleModeStageResultPanel>(p =>
                    {
                        p.Init(stage, getStarCnt, r, chapterIdx, npcIdx, stageNum);
                    }, null, p => { UI.RemovePanelInStack(curPanelContext); } );
                }, null);
        }
        else
        {
            // On failure the result panel opens at once with 0 stars and a null result, without
            // waiting for a reply to the fail packet.
            new Packet.SingleModeStageFail(chapterIdx, npcIdx, stageNum, false).Send(null, null);

            UI.Appear<SingleModeStageResultPanel>(p =>
            {
                p.Init(stage, 0, null, chapterIdx, npcIdx, stageNum);
            }, null, p => { UI.RemovePanelInStack(curPanelContext); });
        }

        // Packs the stage into one int; chapter 2, NPC 3, stage 4 gives 234.
        UserPrefs.SetInt("lastPlayStage", chapterIdx * 100 + npcIdx * 10 + stageNum);

        // Uses wider spacing for analytics, so the same stage gives 20304.
        int stagePk = chapterIdx * 10000 + npcIdx * 100 + stageNum;
        PhoneInterface.analyzerProvider.WorldTourScore(WorldTourScoreAction.TotScore, stagePk, getStarCnt, totalScore);

        float totalStatValue = 0f;
        // The stat score sums every value in statScoreMap and is rounded to an int. The condition
        // count counts bonus entries greater than 0.
        foreach (KeyValuePair<CostumeStatType, float> pair in Def.costumeDefinition.statScoreMap)
        {
            totalStatValue += pair.Value;
        }
        PhoneInterface.analyzerProvider.WorldTourScore(WorldTourScoreAction.StatScore, stagePk, getStarCnt, Mathf.RoundToInt(totalStatValue));

        int bonusStatValueCnt = 0;
        foreach (KeyValuePair<string, float> pair in Def.costumeDefinition.bonusStatScoreMap)
        {
            if (pair.Value > 0)
                bonusStatValueCnt++;
        }
        PhoneInterface.analyzerProvider.WorldTourScore(WorldTourScoreAction.CondCnt, stagePk, getStarCnt, bonusStatValueCnt);
        PhoneInterface.analyzerProvider.WorldTourScore(WorldTourScoreAction.ClothesCnt, stagePk, getStarCnt,
                selectedCostumeList.Count);
    }
}
