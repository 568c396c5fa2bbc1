/*
 * Holds the mission definitions, sorts their keys into per-tab lists for the current character's
 * gender, and answers queries on which missions apply, how many phases are unlocked and how many
 * daily rewards were earned. ReconstructMissionDef must run before GetCurrentAppliedMissionKeys,
 * which reads missionProtosByTab. OnCreate runs it only when the session is logged in. Daily
 * lookups also use the general definition's dailyInitHour and the synced clock.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class CMissionDefinition : IDef {
    public class CCodePrototype {
        public string codeST;
        public string phaseType;
        public NextStageType? nextStage;
    }

    public class CMissionPhasePrototype {
        public int mParam;
        public List<CReward> rewards;
    }

    public class CMissionPrototype {
        public string code;
        public MissionTabType tab;
        public string resetTime;
        public MissionGenderType gender;
        public List<bool> dailyMissionWeekSchedules;
        public string titleST;
        public List<CMissionPhasePrototype> phases;
    }

    public class CMissionDailyRewardPrototype {
        public int dmExp;
        public CReward reward;
    }

    public int dailyInitHour;
    public int dailyGiftExpTot;

    public Dictionary<string, CCodePrototype> code;
    public Dictionary<string, CMissionPrototype> missions;
    public List<CMissionDailyRewardPrototype> dailyReward;

    public enum MissionTabType {
        daily = 0,
        grow = 1,
        challenge = 2,
        collect = 3,
    }

    public enum MissionGenderType {
        both = 0,
        w = 1,
        m = 2
    }

    /// <summary>
    /// Tab to mission keys, filled only by ReconstructMissionDef; a tab with no matching missions
    /// has no entry.
    /// </summary>
    public Dictionary<MissionTabType, List<string>> missionProtosByTab = new Dictionary<MissionTabType, List<string>>();

    /// <summary>
    /// Reused buffer that GetCurrentAppliedMissionKeys clears and refills on every daily call.
    /// </summary>
    private List<string> _dailyMissions = new List<string>();

    void IDef.OnCreate() {
        if(MonoSingleton<Session>.instance.isLoggedIn)
            ReconstructMissionDef(GameData.Character.gender);
    }

    public void ReconstructMissionDef(Gender gender) {
        // Clearing first lets a gender change rebuild the lists without leaving the old keys
        // behind.
        missionProtosByTab.Clear();

        foreach (var mission in missions) {
            MissionTabType tabType = mission.Value.tab;
            MissionGenderType genderType = mission.Value.gender;

            // Matching is done by enum name, so a mission's w or m must match the text of the
            // Gender value exactly.
            if (genderType != MissionGenderType.both && genderType.ToString() != gender.ToString())
                continue;

            if (!missionProtosByTab.ContainsKey(tabType))
                missionProtosByTab.Add(tabType, new List<string>());

            missionProtosByTab[tabType].Add(mission.Key);
        }
    }

    public int GetMissionStageNum(string mkey) {
        List<CMissionPhasePrototype> missionData = missions[mkey].phases;

        int rewardCnt = GameData.MissionInfo.GetMissionRewardCnt(mkey);
        // Unlocked stage is rewards received plus one, capped at the phase count; with 3 phases, 1
        // reward gives 2 and 3 rewards give 3.
        int currentUnLockedStageNum = Mathf.Min(rewardCnt + 1, missionData.Count);

        return currentUnLockedStageNum;
    }

    /* 매일 1 회 식.
        CMissionDailyRewardPrototype.dmExp < ASWD 토탈 exp <= exps.Last(CMissionDailyRewardPrototype.dmExp) 일 때
        CMissionDailyRewardPrototype.dmExp <= ASWD 토탈 exp 를 만족하는 최소 exp 를 list 에서 찾아 index 로 return. (배수는 온전한 배수이어야 함. 전체 합산 exp 가 반드시 방어율 exp 에 일치하지 않음.)
    */
    public int GetReceivedRewardCntByExp(int exp) {
        // Below the first threshold nothing is earned, and at or above the last threshold every
        // reward is earned.
        if (exp < dailyReward[0].dmExp)
            return 0;
        else if (exp >= dailyReward.Last().dmExp)
            return dailyReward.Count;
        // The index of the first threshold above exp equals the number of thresholds reached; with
        // dmExp 10, 30, 60 and exp 35, the loop stops at i = 2.
        int rt = 0;
        for (int i = 0; i < dailyReward.Count; ++i) {
            if (exp < dailyReward[i].dmExp) {
                rt = i;
                break;
            }
        }
        return rt;
    }

    public List<string> GetCurrentAppliedMissionKeys(MissionTabType tabType) {
        if (tabType == MissionTabType.daily) {
            _dailyMissions.Clear();

            // Shifting back by dailyInitHour makes the daily mission day roll over at that hour
            // instead of at midnight.
            DateTime day = Util.SyncNow.AddHours(-1 * Def.generalDefinition.dailyInitHour);
            // Turns DayOfWeek (Sunday = 0) into a Monday-first index: Monday becomes 0 and Sunday
            // becomes 6.
            int dayIndex = ((int)day.DayOfWeek + 6) % 7;
            foreach (string key in Def.missionDefinition.missionProtosByTab[tabType]) {
                CMissionDefinition.CMissionPrototype mission = this.missions[key];
                // A missing or empty schedule means the mission runs every day.
                if (mission.dailyMissionWeekSchedules.IsNullOrEmpty() || mission.dailyMissionWeekSchedules[dayIndex])
                    _dailyMissions.Add(key);
            }

            return _dailyMissions;
        }

        // Non-daily tabs get the stored list itself, not a copy.
        return Def.missionDefinition.missionProtosByTab[tabType];
    }

    public enum NextStageType {
        messenger,
        newItemShop,
        luckyBoxShop,
        shopNormal,
        shopMake,
        myBag,
        worldTour,
        pictorial,
        contest,
        family,
        shopGem,
        vip,
        collection,
        collectionAll,
        audition,
        enquete,
    }
}
