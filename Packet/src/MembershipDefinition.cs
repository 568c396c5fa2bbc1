/*
 * Holds membership data: level experience tables, VIP tiers, roulette packs and monthly rewards.
 * Levels come from a binary search over an experience list that is assumed ascending and unique.
 * The other helpers scan the lists in order and return 1-based levels or 0-based indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class LevAndGrade {
    public int lev;
    public string grade;
}

public class CMembershipDefinition {
    public class ExpNormal : IComparable<int> {
        // 레벨 절대값 = (현재 건 idx + 1).
        public GradeNormal name;
        public int exp;

        public int CompareTo(int o) {
            // Negative when this entry's exp is below the given value, which drives the search
            // direction.
            return exp - o;
        }
    }

    public class VipRewardPrototype {
        public int vipExp;
        public int maxEnergy;
        public int energyResetCnt;
        public int clearCountResetCnt;
        public int pictorialStorageCnt;
        public int luckyBoxFreeRefresh;
        public bool autoPlay3;
        public float discount;
        public List<CReward> achieveRewards;
        public List<CReward> dailyRewards;
    }

    public class RoulettePackPrototype {
        public int haveNewItem;
        public string grade;
        public float timeInterval;
        public CReward reward;
    }

    public class CashMonthlyRewardPrototype {
        public int instantGem;
        public int dailyGem;
    }

    public class CostumeMonthlyRewardPrototype {
        public DateTime startDate;
        public DateTime endDate;
        public CReward reward;
    }

    public int monthlyPrice_W;
    public float monthlyPrice_D;
    public List<RoulettePackPrototype> roulettePack;
    public List<VipRewardPrototype> vipReward;
    public CashMonthlyRewardPrototype cashMonthlyReward;
    public List<CostumeMonthlyRewardPrototype> costumeMonthlyReward;

    /// <summary>
    /// Returns the 1-based level of the last entry whose exp is at or below the given value. Grade
    /// is filled in only for ExpNormal lists.
    /// </summary>
    LevAndGrade getLevAndGradeFromList<T>(List<T> list, int exp)
    where T : IComparable<int> {
        // OrderBy 및 Distinct 사용하지 않고 "기획 단계에서 오름차순 및 unique" 원리로 binary search.
        int rtLev = 0;
        int lowerBound = 0;
        int upperBound = list.Count;
        // For exp 0, 100, 250, 450 and input 300: mid 2 (250 < 300) sets lower 2, mid 3 (450 >
        // 300) sets upper 3, and mid 2 equals lower, so the index is 2 and the level is 3.
        int mid = (lowerBound + upperBound) / 2;
        while (true) {
            if (list[mid].CompareTo(exp) < 0)
                lowerBound = mid;
            else if (list[mid].CompareTo(exp) > 0)
                upperBound = mid;
            else {
                // An exact hit returns that entry; exp 100 in the list above gives index 1, level
                // 2.
                rtLev = mid;
                break;
            }

            mid = (lowerBound + upperBound) / 2;
            if (lowerBound == mid) {
                rtLev = lowerBound;
                break;
            }
        }

        LevAndGrade rt = new LevAndGrade {
            lev = rtLev + 1,
        };

        if (typeof(T) == typeof(ExpNormal)) {
            ExpNormal expNormal = list[rtLev] as ExpNormal;
            rt.grade = expNormal.name.ToString();
        }

        return rt;
    }

    // 레벨 "exp" 이퀄 맥스 exp 여부.
    public bool IsMaxLev(List<ExpNormal> exps, int lev) {
        // The level is 1-based, so the list count is the top level.
        return lev == exps.Count;
    }

    public int GetLev<T>(List<T> list, int exp)
    where T : IComparable<int> {
        LevAndGrade levAndGrade = getLevAndGradeFromList(list, exp);

        return levAndGrade.lev;
    }

    public int GetDesignersClubIndex(int brandNewItemCnt) {
        int curIdx = 0;
        if (brandNewItemCnt == 0)
            return 0;
        for (int i = 0; i < roulettePack.Count; ++i) {
            if (brandNewItemCnt >= roulettePack[i].haveNewItem)
                curIdx = i;
            else
                break;
        }
        return curIdx;
    }

    public int GetLeastAutoClearAvailableLevel() {
        // Falls back to level 1 when no tier enables autoPlay3.
        int leastVipLev = 1;
        for (int i = 0; i < this.vipReward.Count; ++i) {
            if (this.vipReward[i].autoPlay3 == true) {
                leastVipLev = i + 1;
                break;
            }
        }
        return leastVipLev;
    }

    public CostumeMonthlyRewardPrototype GetAppliedCostumeMonthlyReward(DateTime critic) {
        for (int i = 0; i < this.costumeMonthlyReward.Count; i++) {
            // Both bounds are strict, so a time equal to startDate or endDate does not match; no
            // match throws.
            if (costumeMonthlyReward[i].startDate < critic && critic < costumeMonthlyReward[i].endDate)
                return costumeMonthlyReward[i];
        }

        throw new Exception("not exists applied costumeMonthlyReward!!");
    }

    public bool isExistVipDailyReward(int vipLevel) {
        if (vipLevel > vipReward.Count)
            return false;

        // vipLevel is 1-based, so tier n is at index n - 1.
        if (vipReward[vipLevel - 1].dailyRewards == null)
            return false;

        if (vipReward[vipLevel - 1].dailyRewards.Count > 0)
            return true;

        return false;
    }
}
