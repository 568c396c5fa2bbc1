/*
 * Holds one character's saved progress and derives game rules from it: single-mode scores,
 * costumes and their durability, dyes, star and NPC-request rewards, lucky-box slots and
 * collection-set rewards. Single-mode progress is never stored as a position. It is rebuilt from
 * singleModeScoreMap, where a stage with a score above zero counts as cleared. The current
 * chapter, the current NPC and stage, and whether a stage can be entered are each computed from
 * that map in turn. Durability changes go through ReduceCurCostumeDurability, and
 * CancelReduceCurCostumeDurability undoes them.
 */
using System.Collections.Generic;
using System.Linq;
using System;

public class CCharacter
{
    public string id;
    public string accountId;
    public string name;
    public Gender gender;
    public List<CostumeInfo> costumes;
    /// <summary>
    /// Maps the key from CSingleModeDefinition.GetStagePK to the stage's score. A missing key or a
    /// score of zero means the stage is not cleared.
    /// </summary>
    public Dictionary<int, int> singleModeScoreMap = new Dictionary<int, int>();
    public List<string> dyes = new List<string>();
    public List<string> newDyeIds = new List<string>();
    /// <summary>
    /// Each entry is chapterIdx * 10 + rewardIdx, built by SetSingleStarRewardState.
    /// </summary>
    public List<int> singleStarRewardGetStates = new List<int>();

    public List<int> coordinateQuizScoreList;			//각 게임 몇회 진행을 기록해놓을지 어레이

    public Dictionary<int, int> npcRequestStateMap = new Dictionary<int, int>();	//chapter key, 진행한 요청 수

    public System.DateTime lastCFTakeTime;		// 마지막으로 운명 뽑은 시간
    /// <summary>
    /// Null means no slot data, and CanPurchaseLuckybox then returns false.
    /// </summary>
    public LuckyBoxSlots? luckyBoxSlots;		// 럭키박스 슬롯 데이터
    public List<string> getSetRewardList;			// 코디 완성 리워드를 받은 세트_id
    public List<string> getCollectionGroupRewardList;	// 도감 그룹 리워드 받은 그룹

    #region costume

    /// <summary>
    /// Copies identity fields into a new holder, with accountId becoming ownerId. When costumes is
    /// null, the holder's costumes field is left unset.
    /// </summary>
    public CCharacterCostumeHolder GetCostumeHolder()
    {
        var charCostHolder = new CCharacterCostumeHolder();
        charCostHolder.id = id;
        charCostHolder.ownerId = accountId;
        charCostHolder.gender = gender;
        if (costumes != null)
        {
            charCostHolder.costumes = costumes.Clone();
        }
        charCostHolder.name = name;
        return charCostHolder;
    }
    #endregion

    #region single mode

    /// <summary>
    /// A chapter is finished when the last stage of its last NPC has a score. Index 0 is never
    /// checked. The method returns the first chapter from 1 up that is not finished, or
    /// chapters.Count when every chapter is finished.
    /// </summary>
    public int GetCurrentSingleModeChapterIdx()
    {
        for (var i = 1; i < Def.singleModeDefinition.chapters.Count; ++i)
        {
            if (!IsClearSingleModeStage(i, Def.singleModeDefinition.chapters[i].npcCnt, CSingleModeDefinition.NPC_STAGE_CNT))
            {
                return i;
            }
        }
        return Def.singleModeDefinition.chapters.Count;
    }

    public void GetCurrentSingleModeNpcIdxAndStageNum(out int npcIdx, out int stageNum)
    {
        var chapterIdx = GetCurrentSingleModeChapterIdx();

        // Each flat index i maps to an NPC and stage. With NPC_STAGE_CNT of 4, i = 5 gives npcIdx
        // 2 and stageNum 2.
        for (var i = 0; i < Def.singleModeDefinition.GetStageListByChapterIdx(chapterIdx).Count; ++i)
        {
            if (IsNowSingleModeStage(chapterIdx, i / CSingleModeDefinition.NPC_STAGE_CNT + 1, i % CSingleModeDefinition.NPC_STAGE_CNT + 1))
            {
                npcIdx = i / CSingleModeDefinition.NPC_STAGE_CNT + 1;
                stageNum = i % CSingleModeDefinition.NPC_STAGE_CNT + 1;
                return;
            }
        }

        // When no stage in the chapter is current, the method reports the chapter's last NPC and
        // last stage.
        npcIdx = Def.singleModeDefinition.chapters[chapterIdx].npcCnt;
        stageNum = CSingleModeDefinition.NPC_STAGE_CNT;
    }

    public bool IsClearSingleModeStage(int chapterIdx, int npcIdx, int stageNum)
    {
        return GetSingleModeGetScore(chapterIdx, npcIdx, stageNum) > 0;
    }

    /// <summary>
    /// A stage is current when it is not cleared and the stage just before it is cleared. The very
    /// first stage (1, 1, 1) needs no predecessor.
    /// </summary>
    public bool IsNowSingleModeStage(int chapterIdx, int npcIdx, int stageNum)
    {
        if (IsClearSingleModeStage(chapterIdx, npcIdx, stageNum))
        {
            return false;
        }

        if (chapterIdx == 1 && npcIdx == 1 && stageNum == 1)
        {
            return true;
        }

        if (stageNum > 1)
        {
            return IsClearSingleModeStage(chapterIdx, npcIdx, stageNum - 1);
        }

        if (npcIdx > 1)
        {
            return IsClearSingleModeStage(chapterIdx, npcIdx - 1, CSingleModeDefinition.NPC_STAGE_CNT);
        }

        // For the first stage of the first NPC, the predecessor is the last stage of the previous
        // chapter's last NPC.
        return IsClearSingleModeStage(chapterIdx - 1, Def.singleModeDefinition.chapters[chapterIdx - 1].npcCnt, CSingleModeDefinition.NPC_STAGE_CNT);
    }

    // stageKey는 자릿수로 chapterIdx, npcIdx, stageNum을 구분합니다. 10000 자릿수부터 chapterIdx, 100 자릿수부터 npcIdx, 1 자릿수가 stageNum. 예-10203은 chapter 1, npcIdx 2, stageNum 3.
    public bool IsSingleModeStageEnterable(int stageKey)
    {
        var chapterIdx = stageKey / 10000;
        var npcIdx = (stageKey - chapterIdx * 10000) / 100;
        // Only the last digit is read, so stageNum is always in the range 0–9.
        var stageNum = stageKey % 10;
        return IsSingleModeStageEnterable(chapterIdx, npcIdx, stageNum);
    }

    /// <summary>
    /// Any stage in a chapter before the current one is enterable, and any stage in a later chapter
    /// is not.
    /// </summary>
    public bool IsSingleModeStageEnterable(int chapterIdx, int npcIdx, int stageNum)
    {
        // chapterIdx가 더 작다면 전투 가능
        if (GetCurrentSingleModeChapterIdx() > chapterIdx)
        {
            return true;
        }

        // chapterIdx가 더 크다면 전투 불가
        if (GetCurrentSingleModeChapterIdx() < chapterIdx)
        {
            return false;
        }

        // npcIdx, stageNum 비교
        int currentNpcIdx, currentStageNum;
        GetCurrentSingleModeNpcIdxAndStageNum(out currentNpcIdx, out currentStageNum);
        // Within the current chapter, positions are compared as (npcIdx, stageNum) pairs, and the
        // current stage itself is included. If the current position is NPC 2, stage 1, then NPC 1,
        // stage 4 is enterable and NPC 2, stage 2 is not.
        return currentNpcIdx > npcIdx || currentNpcIdx == npcIdx && currentStageNum >= stageNum;
    }

    public int GetSingleModeGetScore(int chapterIdx, int npcIdx, int stageNum)
    {
        var stagePk = CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum);
        if (!singleModeScoreMap.ContainsKey(stagePk))
        {
            return 0;
        }

        return singleModeScoreMap[stagePk];
    }

    public int GetSingleModeTotalScoreInChapter(int chapterIdx)
    {
        var totalScore = 0;
        for (var npcIdx = 1; npcIdx <= Def.singleModeDefinition.chapters[chapterIdx].npcCnt; ++npcIdx)
        {
            // Sums stages 1 through 4 for every NPC in the chapter, adding 0 for stages that have
            // no score.
            for (var stageNum = 1; stageNum <= 4; ++stageNum)
            {
                totalScore += GetSingleModeGetScore(chapterIdx, npcIdx, stageNum);
            }
        }
        return totalScore;
    }
    #endregion

    #region costume durability
    /// <summary>
    /// Works in two passes. The first pass checks every costume and stops at the first item that
    /// has durability and is at zero or below. In that case nothing is decremented and the method
    /// returns false. Only when all items pass does the second pass decrement each item that has
    /// durability. Costumes whose item is not found are skipped in both passes.
    /// </summary>
    public bool ReduceCurCostumeDurability<T>(List<T> costumes) where T : SimpleCostumeInfo
    {
        for (int i = 0, cnt = costumes.Count; i < cnt; ++i)
        {
            CItem item = GameData.Items.GetItemByItemId(costumes[i].di);

            if (item == null)
            {
                continue;
            }

            if (item.HasDurability() && item.durability <= 0)
            {
                // The warning and the dye-mode shortcut only appear when the bag panel is on top.
                // The method returns false in every case.
                PanelContext topPanelContext = UI.GetTopPanelContext();
                if (topPanelContext is MyBagPanel)
                {
                    MyBagPanel myBagPanel = topPanelContext as MyBagPanel;
                    myBagPanel.SetFocusByItem(item);
                    UI.ShowMessageBox(ST.Get("titleNotEnoughItemDurability"),
                                        string.Format(ST.Get("textNotEnoughItemDurability"),
                                                        ST.GetCostumeName(item.itemId),
                                                        ST.GetDyeBtnText(item.GetCostumePrototype().dyeType.ToString())),
                                        ST.GetDyeBtnText(item.GetCostumePrototype().dyeType.ToString()), () =>
                                        {
                                            myBagPanel.OnClickDyeMode();
                                        },
                                        ST.Get("later"));
                }

                return false;
            }
        }

        for (int i = 0, cnt = costumes.Count; i < cnt; ++i)
        {
            CItem item = GameData.Items.GetItemByItemId(costumes[i].di);

            if (item != null && item.HasDurability())
            {
                item.durability--;
            }
        }
        return true;
    }

    /// <summary>
    /// Reverses a successful ReduceCurCostumeDurability by adding 1 back to the same items. Calling
    /// it without an earlier reduction raises durability above its previous value.
    /// </summary>
    public void CancelReduceCurCostumeDurability<T>(List<T> costumes) where T : SimpleCostumeInfo
    {
        for (int i = 0, cnt = costumes.Count; i < cnt; ++i)
        {
            CItem item = GameData.Items.GetItemByItemId(costumes[i].di);

            if (item != null && item.HasDurability())
            {
                item.durability++;
            }
        }
    }

    #endregion

    // 프로필 페이지 세트 아이템 혜택 리워드
    #region CollectionSetReward
    public bool IsCostumeSetAllHave(string setId)
    {
        CollectionSetPrototype costumeSetPrototype = Def.collectionDefinition.setList[setId];
        var total = costumeSetPrototype.costumeIds.Count;
        var had = 0;

        for (int i = 0; i < costumeSetPrototype.costumeIds.Count; i++)
        {
            if (GameData.Items.HaveItemByItemId(costumeSetPrototype.costumeIds[i]))
            {
                had++;
            }
        }
        // A set with no costumes counts as complete, because 0 >= 0.
        return had >= total;
    }

    public bool IsCostumeSetRewardReceivable(string setId)
    {
        // A set is receivable only when its reward is not already recorded in getSetRewardList and
        // every costume in it is owned.
        return !getSetRewardList.Contains(setId) && IsCostumeSetAllHave(setId);
    }
    #endregion

    #region dye
    public void InitNewDyeList()
    {
        // Replaces the in-memory list with the copy saved in UserPrefs.
        newDyeIds = UserPrefs.GetNewDyeIds();
    }
    public void AddDye(string dyeId)
    {
        // A new dye is added both to the owned list and to the "new" list. Only the "new" list is
        // written to UserPrefs.
        dyes.Add(dyeId);
        newDyeIds.Add(dyeId);
        UserPrefs.SetNewDyeIds(newDyeIds);
    }

    public void RemoveNewDyeList(string dyeId)
    {
        newDyeIds.Remove(dyeId);
        UserPrefs.SetNewDyeIds(newDyeIds);
    }

    public bool IsNewDye(string dyeId)
    {
        return newDyeIds.Contains(dyeId);
    }
    #endregion

    #region single star reward
    public bool AlreadyGetSingleStarReward(int chapterIdx, int rewardIdx)
    {
        // For chapter 3 and reward 2 the key is 32. Keys stay distinct only while rewardIdx is
        // between 0 and 9.
        int stateKey = chapterIdx * 10 + rewardIdx;
        return singleStarRewardGetStates.Contains(stateKey);
    }

    public void SetSingleStarRewardState(int chapterIdx, int rewardIdx)
    {
        int stateKey = chapterIdx * 10 + rewardIdx;
        // Recording the same reward twice leaves a single entry.
        if (!singleStarRewardGetStates.Contains(stateKey))
        {
            singleStarRewardGetStates.Add(stateKey);
        }
    }
    #endregion


    public int GetNpcRequestState(int chapterIdx)
    {
        // Returns the number of requests completed in the chapter, or 0 when none are recorded.
        return npcRequestStateMap.ContainsKey(chapterIdx) ? npcRequestStateMap[chapterIdx] : 0;
    }

    public NpcRequestPrototype GetNpcRequest(int chapterIdx)
    {
        var requestState = GetNpcRequestState(chapterIdx);
        // The next request's key is chapterIdx * 100 + completed + 1, so chapter 2 with 3
        // completed looks up 204. It returns null when there is no such request.
        if (Def.singleModeDefinition.npcRequests.ContainsKey(chapterIdx * 100 + requestState + 1))
        {
            return Def.singleModeDefinition.npcRequests[chapterIdx * 100 + requestState + 1];
        }

        return null;
    }

    public void AddNpcRequestState(int chapterIdx)
    {
        if (!npcRequestStateMap.ContainsKey(chapterIdx))
        {
            npcRequestStateMap[chapterIdx] = 0;
        }

        npcRequestStateMap[chapterIdx]++;
    }

    public bool CanPurchaseLuckybox()
    {
        // A box can be bought only when there are slots and fewer taken indices in getIdxs than
        // there are slots.
        return luckyBoxSlots != null && luckyBoxSlots.Value.slots.Count > 0 && luckyBoxSlots.Value.slots.Count > luckyBoxSlots.Value.getIdxs.Count;
    }

    public int GetCollectionRewardCnt()
    {
        var cnt = 0;
        foreach (KeyValuePair<string, CollectionSetPrototype> entry in Def.collectionDefinition.setList)
        {
            // These counters check through GameData.Character, not this instance, so the counts
            // describe that character.
            if (GameData.Character.IsCostumeSetRewardReceivable(entry.Key))
            {
                cnt++;
            }
        }
        return cnt;
    }

    public int GetTotalCollectionAllHaveCnt()
    {
        var cnt = 0;
        foreach (KeyValuePair<string, CollectionSetPrototype> entry in Def.collectionDefinition.setList)
        {
            if (GameData.Character.IsCostumeSetAllHave(entry.Key))
            {
                cnt++;
            }
        }
        return cnt;
    }

    public int GetCollectionRewardCntByGroupId(string groupId)
    {
        var cnt = 0;
        foreach (KeyValuePair<string, CollectionSetPrototype> entry in Def.collectionDefinition.setList)
        {
            // Counts only sets in the given group whose reward can be received now.
            if (entry.Value.groupId == groupId &&
                GameData.Character.IsCostumeSetRewardReceivable(entry.Key))
            {
                cnt++;
            }
        }
        return cnt;
    }
}
