/*
 * Holds the costume tables and scores an outfit against a TasteCatchStagePrototype. After loading,
 * OnCreate fills in derived data: each category prototype gets its own key, costumes are counted
 * per gender, and each costume listed in a set gets that set's id. CalcCostumeScore adds up stat
 * values from base categories, fits values from other categories into the accApplyToScoreMax
 * budget, clamps and scales each stat, then adds stage bonuses whose conditions some costume
 * meets. It leaves its breakdown in statScoreMap and bonusStatScoreMap. The IsConditionSatisfied
 * overloads test tags and dye coverage, and they also drive the comparer that
 * GetCostumeIdsForBestDresser uses to rank costumes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CCostumeDefinition : IDef2
{
    #region IDef2
    void IDef2.OnLateCreate()
    {
    }
    #endregion

    public int accApplyToScoreCnt;
    /// <summary>
    /// Budget for the summed category maxStat of positive candidates from non-base categories that
    /// CalcCostumeScore counts for each stat type.
    /// </summary>
    public int accApplyToScoreMax;

    public Dictionary<string, CostumePrototype> costumes;
    public Dictionary<string, DropInfosPrototype> dropInfos;
    public Dictionary<string, ClsBonusPrototype> clsBonus;
    public List<int> gradeToDurability;
    public List<string> initSelectDresses;
    public Dictionary<Gender, List<List<string>>> initDressSet;
    public Dictionary<Gender, Dictionary<string,string>> defaultCostume;
    public Dictionary<string, CostumeSetPrototype> setList;

    /// <summary>
    /// Keyed by the costume type string, which CostumePrototype.type and CostumeInfo.type are
    /// compared against; OnCreate copies each key into its prototype's category field.
    /// </summary>
    public Dictionary<string, CategoryPrototype> category;

    public Dictionary<string, DyeCostPrototype> dyeCost;

    public Dictionary<string, List<string>> searchTags;

    /// <summary>
    /// Scratch space per scored stat type, holding values from non-base categories until the budget
    /// check; it is rebuilt on every CalcCostumeScore call.
    /// </summary>
    private Dictionary<CostumeStatType, List<AccCandiateInfo>> accCandidateMap = new Dictionary<CostumeStatType, List<AccCandiateInfo>>();
    /// <summary>
    /// Per-stat result of the most recent CalcCostumeScore call, after clamping and the
    /// satisfaction multiplier; each call overwrites what the previous call left here.
    /// </summary>
    public Dictionary<CostumeStatType, float> statScoreMap = new Dictionary<CostumeStatType, float>();
    /// <summary>
    /// Per-bonus result of the most recent CalcCostumeScore call, keyed by condition id; it stays
    /// empty when includeBonus is false.
    /// </summary>
    public Dictionary<string, float> bonusStatScoreMap = new Dictionary<string, float>();

    /// <summary>
    /// Filled by OnCreate; GetTotalCostumeCnt hands out this same dictionary instance, so callers
    /// see later changes to it.
    /// </summary>
    public Dictionary<Gender, int> totalCostumeCntMap = new Dictionary<Gender, int>();

    public CCostumeDefinition()
    {
    }

    void IDef.OnCreate()
    {
        foreach (var c in category)
        {
            c.Value.category = c.Key;
        }

        // Both genders start at zero so the increments below have keys to update, and a gender
        // with no costumes still reports 0.
        totalCostumeCntMap[Gender.m] = 0;
        totalCostumeCntMap[Gender.w] = 0;
        foreach (var costume in costumes)
        {
            totalCostumeCntMap[costume.Value.gender]++;
        }

        foreach (var set in setList)
        {
            for (int i=0; i<set.Value.costumeIds.Count; i++)
            {
                // Set entries naming ids missing from costumes are skipped; a costume listed in
                // several sets keeps the id of the last set enumerated.
                if (costumes.ContainsKey(set.Value.costumeIds[i]))
                {
                    CostumePrototype costume = costumes[set.Value.costumeIds[i]];
                    costume.setId = set.Key;
                }
            }
        }
    }

    /// <summary>
    /// Removes and returns only the first costume whose type equals category, which shrinks the
    /// caller's list; returns null when none matches.
    /// </summary>
    private string PopCostumeIdbyCategoryInList(string category, List<CostumeInfo> costumes)
    {
        for (int i = 0; i < costumes.Count; ++i)
        {
            if (costumes[i].type == category)
            {
                string costumeId = costumes[i].di;
                costumes.RemoveAt(i);
                return costumeId;
            }
        }

        return null;
    }

    /// <summary>
    /// TasteCatchStagePrototype의 스텟에 맞춰 최고 갯수의 코스튬를 만들어낸다. 
    /// </summary>
    /// <param name="tasteCatchStageProto">Taste catch stage proto.</param>
    /// <param name="costumes">Costumes.</param>
    /// <returns>The costume I ds for best dresser.</returns>
    public List<string> GetCostumeIdsForBestDresser(TasteCatchStagePrototype tasteCatchStageProto, List<CostumeInfo> costumes)
    {
        // Order matters: each of these categories adds at most one costume, taken before any
        // ranking, and these ids go at the front of the result.
        List<string> prioritizedCategoryList = new List<string>{"lbub", "ub", "lb", "hr", "ft"};

        List<string> bestCostumeIds = new List<string>();

        for (int i = 0; i < prioritizedCategoryList.Count; ++i)
        {
            string costumeId = PopCostumeIdbyCategoryInList(prioritizedCategoryList[i], costumes);
            if (false == costumeId.IsNullOrEmpty())
            {
                bestCostumeIds.Add(costumeId);
            }
        }

        // Sorts the remaining costumes in place, so the caller's list ends up both shortened and
        // reordered; costumes meeting a stage bonus condition come first, then higher
        // stage-relevant stat sums.
        costumes.Sort(new CostumeComparer(tasteCatchStageProto));

        // Fills up to eight ids in total: if all five categories were found, three more come from
        // the sorted rest; if only two were found, six more do.
        for (int i = 0; bestCostumeIds.Count < 8 && i < costumes.Count; ++i)
        {
            bestCostumeIds.Add(costumes[i].di);
        }

        return bestCostumeIds;
    }

    // Compare function
    class CostumeComparer : IComparer<CostumeInfo>
    {
        private TasteCatchStagePrototype tasteCatchStageProto;

        public CostumeComparer(TasteCatchStagePrototype tasteCatchStageProto)
        {
            this.tasteCatchStageProto = tasteCatchStageProto;
        }

        /// <summary>
        /// Puts costumes that meet any of the stage's bonus conditions ahead of those that meet
        /// none; between two of the same kind, the larger sum of stage-scored stats comes first.
        /// </summary>
        public int Compare(CostumeInfo x, CostumeInfo y)
        {
            // Compare
            bool xIsBonus = Def.costumeDefinition.IsConditionSatisfied(x, tasteCatchStageProto);
            bool yIsBonus = Def.costumeDefinition.IsConditionSatisfied(y, tasteCatchStageProto);

            if (xIsBonus && !yIsBonus)
                return -1;

            if (!xIsBonus && yIsBonus)
                return 1;

            // Both ids must be present in Def.costumeDefinition.costumes, because the indexer
            // throws on a missing key; the lookup goes through that shared instance.
            CostumePrototype xInfo = Def.costumeDefinition.costumes[x.di];
            CostumePrototype yInfo = Def.costumeDefinition.costumes[y.di];
            int xStatSum = 0;
            // Only stats listed in the stage's statScore count: a costume with stats A=5 and C=9,
            // checked against a stage that scores A and B, sums to 5.
            for (int i = 0; i < xInfo.stats.Count; i++)
            {
                if (tasteCatchStageProto.statScore.Contains(xInfo.stats[i].stat))
                {
                    xStatSum += xInfo.stats[i].val;
                }
            }
            int yStatSum = 0;
            for (int i = 0; i < yInfo.stats.Count; i++)
            {
                if (tasteCatchStageProto.statScore.Contains(yInfo.stats[i].stat))
                    yStatSum += yInfo.stats[i].val;
            }

            if (xStatSum > yStatSum)
                return -1;
            else
                return 1;
        }
    }

    /// <summary>
    /// statMax carries the category's maxStat and is weighed against accApplyToScoreMax; stat is
    /// the value after statScoreRate scaling and any part cap.
    /// </summary>
    private struct AccCandiateInfo
    {
        public int statMax;
        public float stat;

        public AccCandiateInfo(int statMax, float stat) {
            this.statMax = statMax;
            this.stat = stat;
        }
    }

    /// <summary>
    /// Orders candidates from highest stat to lowest so the budget loop in CalcCostumeScore takes
    /// the largest values first.
    /// </summary>
    private class AccCandiateInfoCompare : IComparer<AccCandiateInfo>
    {
        public int Compare(AccCandiateInfo x, AccCandiateInfo y) {
            if (x.stat > y.stat) {
                return -1;
            }
            return 1;
        }
    }

    /// <summary>
    /// Returns baseStatSum plus bonusStatSum for the outfit and throws if an outfit id is missing
    /// from costumes. When both fsInfo and adInfo are passed, fsInfo decides the rates and the
    /// caps.
    /// </summary>
    public float CalcCostumeScore(TasteCatchStagePrototype tasteCatchStageProto, List<CostumeInfo> costumes, SingleModeFashionShowInfoPrototype fsInfo = null, bool includeBonus = true, List<string> desireAndRecommendItems = null, List<string> badConcepts = null, AuditionPrototype adInfo = null)
    {
        List<CostumeStatType> statTypes = tasteCatchStageProto.statScore;

        // Clearing is needed because these maps are fields reused across calls; even so, Add below
        // throws if statScore lists the same stat type twice.
        accCandidateMap.Clear();
        statScoreMap.Clear();
        bonusStatScoreMap.Clear();

        foreach (CostumeStatType stat in statTypes)
        {
            accCandidateMap[stat] = new List<AccCandiateInfo>();
            statScoreMap.Add(stat, 0);
        }

        float baseStatSum = 0;
        float bonusStatSum = 0;

        float statScoreRate = 1f;
        float bonusScoreRate = 1f;
        float desireBounsRate = 0f;
        float badConceptPenalty = 0f;

        if (fsInfo != null)
        {
            statScoreRate = fsInfo.score_stat;
            bonusScoreRate = fsInfo.score_bonus;
            desireBounsRate = fsInfo.desireItemBonus;
            badConceptPenalty = fsInfo.badConceptPenalty;
        }
        else if(adInfo != null)
        {
            statScoreRate = 1f;
            bonusScoreRate = 1f;
            desireBounsRate = 0;
            badConceptPenalty = adInfo.badConceptPenalty;
        }
        else
        {
            // Without fsInfo or adInfo, contest-wide rates apply and the desire bonus and
            // bad-concept penalty are both 0.
            statScoreRate = Def.contestDefinition.scoreStat;
            bonusScoreRate = Def.contestDefinition.scoreBonus;
            desireBounsRate = 0;
            badConceptPenalty = 0;
        }

        int desireAndRecommendCnt = 0;
        if (desireAndRecommendItems.IsNullOrEmpty() == false)
        {
            for (int i = 0; i < costumes.Count; ++i)
            {
                if (desireAndRecommendItems.Contains(costumes[i].di))
                    ++desireAndRecommendCnt;
            }
        }

        int badConceptCnt = 0;
        if (badConcepts.IsNullOrEmpty() == false)
        {
            for (int i = 0; i < costumes.Count; ++i)
            {
                // A costume counts once, no matter how many of its concepts appear in badConcepts.
                if (costumes[i].concept != null && costumes[i].concept.ContainsAny(badConcepts))
                    ++badConceptCnt;
            }
        }

        float userSatisfactionBonusRate = 0;

        // The penalty part is capped at 30 before dividing by 100. With desire rate 5 and 2
        // matches, and penalty 10 with 4 bad costumes, the rate is (10 - min(30, 40)) / 100 =
        // -0.2, so stat scores are multiplied by 0.8.
        if (desireAndRecommendCnt > 0 || badConceptCnt > 0)
        {
            // 쇼판에서는 fsInfo != null
            userSatisfactionBonusRate = (desireBounsRate * desireAndRecommendCnt - Mathf.Min(30f, badConceptPenalty * badConceptCnt)) / 100;
        }

        foreach (CostumeInfo costume in costumes)
        {
            if (false == this.costumes.ContainsKey(costume.di))
            {
                throw new Exception("costumeDef not have [" + costume.di + "] in CalcCostumeScore!");
            }

            CostumePrototype costumeProto = this.costumes[costume.di];
            // Every costume's type must be a key in category, because the indexer throws
            // otherwise; categories without hasStat add nothing.
            CategoryPrototype categoryProto = category[costumeProto.type];

            if (categoryProto.hasStat)
            {
                foreach (CostumeStatPrototype statProto in costumeProto.stats)
                {
                    if (accCandidateMap.ContainsKey(statProto.stat))
                    {
                        // Values are first scaled by statScoreRate. With fsInfo they are then
                        // capped at maxStat times the part's ratio: maxStat 200 and a ratio of 0.3
                        // cap a value at 60.
                        float val = statProto.val * statScoreRate;
                        if (fsInfo != null)
                        {
                            float maxVal = fsInfo.maxStat * Def.singleModeDefinition.maxStatRatioByItemPart[costumeProto.type];
                            if (val > maxVal)
                                val = maxVal;
                        }

                        // Base categories add straight to the stat total; values from all other
                        // score types wait for the budget pass below.
                        if (categoryProto.scoreType == CostumeScoreType.@base)
                        {
                            statScoreMap[statProto.stat] += val;
                        }
                        else
                        {
                            accCandidateMap[statProto.stat].Add(new AccCandiateInfo(categoryProto.maxStat, val));
                        }
                    }
                }
            }
        }

        foreach (KeyValuePair<CostumeStatType, List<AccCandiateInfo>> kv in accCandidateMap)
        {
            kv.Value.Sort(new AccCandiateInfoCompare()); // sort by accCandidate.stat
            int newStat = 0;
            for (int i = 0; i < kv.Value.Count; ++i)
            {
                // Positive values are taken while the summed statMax stays within
                // accApplyToScoreMax. With a budget of 10 and candidates 50/6, 40/6 and 30/4
                // (stat/statMax), 50 is taken (used 6), 40 is skipped (12 > 10) and 30 is taken
                // (used 10), for a total of 80.
                if (kv.Value[i].stat > 0)
                {
                    // 보너스 가중치 적용된 수치로 스텟 점수 환산
                    if (newStat + kv.Value[i].statMax <= accApplyToScoreMax)
                    {
                        statScoreMap[kv.Key] += kv.Value[i].stat;
                        newStat += kv.Value[i].statMax;
                    }
                }
                else
                {
                    // Zero or negative values skip the budget and are always added.
                    statScoreMap[kv.Key] += kv.Value[i].stat;
                }
            }
        }

        foreach (CostumeStatType statType in statTypes)
        { 
            // 스텟 제한
            if (Def.tasteCatchDefinition.limitStatMax)
            {
                // The cap comes from fsInfo, then adInfo, then the global base value. It is
                // applied before the satisfaction multiplier, so limit 100, value 120 and rate 0.1
                // give 110.
                int limitStat = Def.tasteCatchDefinition.limitStatBaseVal;
                if (fsInfo != null)
                    limitStat = fsInfo.maxStatGauge;
                else if (adInfo != null)
                    limitStat = adInfo.maxStatGauge;

                if (statScoreMap[statType] > limitStat)
                    statScoreMap[statType] = limitStat;
            }

            statScoreMap[statType] = statScoreMap[statType] * (1 + userSatisfactionBonusRate);

            baseStatSum += statScoreMap[statType];
        }

        if (includeBonus)
        {
            List<TasteCatchBonusScorePrototype> bonusInfos = tasteCatchStageProto.bonusScore;

            int index = 0;
            foreach (TasteCatchBonusScorePrototype bonusInfo in bonusInfos)
            {
                float bonusStatVal = 0;

                // A bonus applies when any single costume meets its condition, and its value is a
                // percentage of baseStatSum: baseStatSum 500, rat 20 and bonusScoreRate 1 give
                // 100.
                if (IsConditionSatisfied(costumes, Def.tasteCatchDefinition.conditions[bonusInfo.cond]))
                {
                    bonusStatVal = baseStatSum * bonusInfo.rat * bonusScoreRate * 0.01f;
                    
                    // bonusBaseScore is read by the bonus's position in bonusScore, so the two
                    // lists must line up entry for entry.
                    if (fsInfo != null)
                    {
                        // fsInfo의 특정보너스 BaseScore가 보너스배율적용 대상
                        bonusStatVal += fsInfo.bonusBaseScore[index] * (1 + userSatisfactionBonusRate);
                    }
                }

                // Bonuses that are not met are stored as 0; Add throws if the stage lists the same
                // cond twice.
                bonusStatScoreMap.Add(bonusInfo.cond, bonusStatVal);
                index++;
            }

            index = 0;

            foreach (TasteCatchBonusScorePrototype bonusInfo in bonusInfos)
            {
                // Bonus caps apply only with fsInfo or adInfo. index advances only inside this
                // branch, which is enough because the test gives the same result for every bonus.
                if (fsInfo != null || adInfo != null)
                {
                    // 스텟 제한
                    if (Def.tasteCatchDefinition.limitStatMax)
                    {
                        // Unlike the stat cap, the bonus cap is scaled by the satisfaction rate
                        // and rounded: gauge 50 with rate -0.2 caps at 40.
                        int limitStat = 0;
                        if (fsInfo != null)
                            limitStat = Mathf.RoundToInt(fsInfo.maxBonusGauge[index] * (1 + userSatisfactionBonusRate));
                        else
                            limitStat = Mathf.RoundToInt(adInfo.maxBonusGauge[index] * (1 + userSatisfactionBonusRate));

                        if (bonusStatScoreMap[bonusInfo.cond] > limitStat)
                            bonusStatScoreMap[bonusInfo.cond] = limitStat;
                    }

                    index++;
                }
                bonusStatSum += bonusStatScoreMap[bonusInfo.cond];
            }
        }

        float score = baseStatSum + bonusStatSum;
        return score;
    }

    // 주어진 착장이 조건을 만족시키면 true, 아니면 false
    public bool IsConditionSatisfied(CostumeInfo costume, TasteCatchConditionPrototype conditionProto)
    {
        // An empty condition tag list passes the tag step as long as the costume has at least one
        // tag of its own.
        bool isCondSatisfiedTag = true;
        CostumePrototype costumeProto = costumes[costume.di];
        List<string> costumeTags = costumeProto.tag;
        // 착장태그가 없음
        if (costumeTags.IsNullOrEmpty())
        {
            isCondSatisfiedTag = false;
        }
        // 조건에 기술된 모든 태그를 만족시키는지
        else
        {
            foreach (string condTag in conditionProto.tag)
            {
                // 조건 태그가 착장태그 목록(or 착장 카테고리)에 있어야 함
                isCondSatisfiedTag &= costumeTags.Contains(condTag) || costumeProto.type == condTag;

                if (false == isCondSatisfiedTag)
                {
                    break;
                }
            }
        }

        // 태그 조건 불만족
        if (false == isCondSatisfiedTag)
        {
            return false;
        }

        // 조건 코드가 특정 색상
        if (conditionProto.code == "co")
        {
            // The dye check needs both lists to be non-empty. Parts past the shorter list, null
            // entries of p and dyeCnt entries without a value are ignored.
            if (costume.p.IsNullOrEmpty() || costumeProto.dyeCnt.IsNullOrEmpty())
            {
                return false;
            }

            // 색상코드
            string simCode = (string)conditionProto.param[0];
            // 특정색상이 차지하는 범위비율
            int range = (int)conditionProto.param[1];

            // 모든 염색범위
            int totalCnt = 0;
            // 평가색상이 차지하는 범위 합
            int m_dyeCnt = 0;
            // 부위 개수만큼 루프
            for (int i = 0; i < costumeProto.dyeCnt.Count && i < costume.p.Count; ++i)
            {
                if (costume.p[i] != null)
                {
                    if (costumeProto.dyeCnt[i].HasValue)
                    {
                        // 부위의 염색범위는 dyeCnt[i]에 기술 
                        totalCnt += costumeProto.dyeCnt[i].Value;
                        // 조건에 명시된 범위만큼 만족되는지 판단
                        if (Def.colorDefinition.colors[PaletteHelper.GetColorNameFromPaletteName(costume.p[i], false)].simC.Contains(simCode))
                        {
                            m_dyeCnt += costumeProto.dyeCnt[i].Value;
                        }
                    }
                }
            }
            // Cross-multiplying avoids integer division. With dye counts 3 and 1, and only the
            // first part matching, the total is 4 and the match is 3: range 70 passes (280 <=
            // 300), but range 80 fails (320 > 300).
            isCondSatisfiedTag = m_dyeCnt > 0 && (totalCnt * range) <= (m_dyeCnt * 100);
        }

        return isCondSatisfiedTag;
    }

    // 주어진 착장 중 하나로 조건을 만족시키면 true, 아니면 false
    public bool IsConditionSatisfied(List<CostumeInfo> costumes, TasteCatchConditionPrototype conditionProto)
    {
        // Stops at the first matching costume; an empty list gives false.
        foreach (CostumeInfo costume in costumes)
        {
            if (IsConditionSatisfied(costume, conditionProto))
                return true;
        }

        return false;
    }

    // 한개의 착장으로 보너스 조건을 충족시키면 true 아니면 false
    public bool IsConditionSatisfied(CostumeInfo cos, TasteCatchStagePrototype tasteCatchStageProto)
    {
        // An empty bonusScore gives false, and each cond id must exist in
        // Def.tasteCatchDefinition.conditions, because the indexer throws otherwise.
        List<TasteCatchBonusScorePrototype> bonusInfos = tasteCatchStageProto.bonusScore;

        // 스테이지의 보너스 항목 중 하나라도 만족하면 true 
        foreach (TasteCatchBonusScorePrototype bonusInfo in bonusInfos)
        {
            TasteCatchConditionPrototype cond = Def.tasteCatchDefinition.conditions[bonusInfo.cond];
            if (IsConditionSatisfied(cos, cond))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the live map filled by OnCreate, not a copy.
    /// </summary>
    public Dictionary<Gender, int> GetTotalCostumeCnt()
    {
        return totalCostumeCntMap;
    }
}
