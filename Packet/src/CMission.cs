/*
 * Holds per-mission progress keyed by mission key and turns it into a display state using the
 * mission definitions in Def.missionDefinition. GetMissionState does the core work. It picks the
 * current phase from the number of rewards already taken, caps progress at that phase's target and
 * applies day-based reset rules to daily-tab missions. The counting helpers call it for each
 * currently applied key, or for each stored key, and count the Receivable results.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class CMission
{
	public Dictionary<string, MissionProgressInfo> map = new Dictionary<string, MissionProgressInfo>(); // <missionKey, MissionProgressInfo>
	
	public class MissionProgressInfo
	{
		public int val;
		public int rewardCnt;
        public DateTime? startDtm; // only For Daily Mission, 날짜 기준 초기화를 위함.
        public DateTime? lastRecvDtm; //for nonStop episode count
    }


	public int GetMissionValue(string mkey)
	{
		// A null or empty map and an unknown key both read as 0, so callers need not check first.
		if(map.IsNullOrEmpty() || !map.ContainsKey(mkey))
			return 0;
		return map[mkey].val;
	}
	public int GetMissionRewardCnt(string mkey)
	{
		if (map.IsNullOrEmpty() || !map.ContainsKey(mkey))
			return 0;
		return map[mkey].rewardCnt;
	}

	/// <summary>
	/// rewardCnt: Owned Count
	/// UI에서 Owned는 0부터 보여준다.
	/// Owned==phases.count에서 잠금처리
	/// </summary>
	public MissionStateInfo GetMissionState(string mkey)
	{
        // Indexing throws KeyNotFoundException for a key with no definition. Progress is read from
        // GameData.MissionInfo.map, and a key absent there gets a fresh record with zero counts
        // and no dates.
        CMissionDefinition.CMissionPrototype mproto = Def.missionDefinition.missions[mkey];
		var info = new CMission.MissionProgressInfo();
		if(GameData.MissionInfo.map.ContainsKey(mkey))
			info = GameData.MissionInfo.map[mkey];
        int ownedCnt = info.rewardCnt;
        // With 3 phases, ownedCnt 1 uses phases[1]. ownedCnt 2 is the end phase and uses
        // phases[2]. ownedCnt 3 is sold out and still uses phases[2], so the index never goes past
        // the last phase.
        bool isEndOfPhase = mproto.phases.Count <= ownedCnt + 1;
        bool isSoldOut = mproto.phases.Count <= ownedCnt;

        CMissionDefinition.CMissionPhasePrototype phaseProto = isEndOfPhase ? mproto.phases[mproto.phases.Count - 1] : mproto.phases[ownedCnt];
        int rewardCnt = phaseProto.mParam;
        // Progress is capped at the phase target, so val 7 against an mParam of 5 shows 5 of 5.
        int curVal = Mathf.Min(info.val, rewardCnt);
        List<CReward> rewards = phaseProto.rewards;
       
        MissionState stateRet = MissionState.NotReceivable;
        if (mproto.tab == CMissionDefinition.MissionTabType.daily)
        {
            if (!info.startDtm.HasValue)
            {
                //WWW연결 안 되어서 지연된 경우 받을 수 있어야함. 활성화 시 WWW 연결됨.
                return new MissionStateInfo()
                {
                    curVal = 0,
                    totVal = rewardCnt,
                    state = MissionState.NotReceivable,
                    rewards = rewards
                };
            }

            int initHour = Def.missionDefinition.dailyInitHour;
            // When the day difference from startDtm to the synced current time, computed with
            // dailyInitHour, is positive, the stored progress is reported as 0 and the mission is
            // not receivable.
            int isPreDay = Util.GetDayDiffBasedOnZeroKST(info.startDtm.Value, Util.SyncUtcNow, initHour);
            if (isPreDay > 0)
            {
                return new MissionStateInfo()
                {
                    curVal = 0,
					totVal = rewardCnt,
                    state = MissionState.NotReceivable,
                    rewards = rewards
                };
            }
            if (curVal < rewardCnt)
            {
                stateRet = MissionState.NotReceivable;
            }
            else //complete
            {
                // A missing lastRecvDtm counts as a difference of 1, so a first completion is
                // Receivable. A difference of 0 or less means the reward was already taken in this
                // cycle, and the state is Completed. Daily missions never check isSoldOut.
                int isAlreadyCompletedToday = !info.lastRecvDtm.HasValue ? 1
                            : Util.GetDayDiffBasedOnZeroKST(info.lastRecvDtm.Value, Util.SyncUtcNow, initHour);
                if (isAlreadyCompletedToday > 0)
                {
                    stateRet = MissionState.Receivable;
                }
                else
                {
                    stateRet = MissionState.Completed;
                }
            }
            return new MissionStateInfo() { curVal = curVal, totVal = rewardCnt, state = stateRet, rewards = rewards };
        }
        else
        {
            // Non-daily missions stay Completed once every phase reward has been taken, whatever
            // their progress.
            if (isSoldOut)
            {
                stateRet = MissionState.Completed;
            }
            else
            {
                stateRet = curVal >= rewardCnt ? MissionState.Receivable : MissionState.NotReceivable;
            }
        }
        return new MissionStateInfo() { state = stateRet, curVal = curVal, totVal = rewardCnt, rewards = rewards };
    }

    DateTime GetShiftedKstFromUtc(DateTime utc, int shiftHour)
    {
        var kst = Util.GetServerLocalDateTime(utc);
        return kst.AddHours(shiftHour);
    }

    public bool CanGetMissionReward()
    {
        return GetAvailableMissionRewardCnt() > 0;
    }

    public int GetAvailableMissionRewardCnt()
    {
        int rewardCnt = 0;
        // Tabs come from the keys of missionProtosByTab, and each tab's currently applied keys are
        // evaluated with GetMissionState.
        foreach (var pair in Def.missionDefinition.missionProtosByTab)
        {
            var tabType = pair.Key;
            List<string> keyList = Def.missionDefinition.GetCurrentAppliedMissionKeys(tabType);
            foreach(string key in keyList)
            {
                if (this.GetMissionState(key).state == MissionState.Receivable)
                {
                    ++rewardCnt;
                }
            }
        }
        return rewardCnt;
    }

    public int GetMissionRewardsCntByType(CMissionDefinition.MissionTabType type)
    {
        var rewardCnt = 0;
        List<string> keyList = Def.missionDefinition.GetCurrentAppliedMissionKeys(type);

        foreach (string key in keyList)
        {
            if (this.GetMissionState(key).state == MissionState.Receivable)
            {
                ++rewardCnt;
            }
        }
        return rewardCnt;
    }

    public List<string> GetReceivableMissionKeyList()
    {
        List<string> keyList = new List<string>();
        foreach(var pair in map)
        {
            var missionKey = pair.Key;
            // Stored keys with no definition are skipped here because GetMissionState would throw
            // on them.
            if (!Def.missionDefinition.missions.ContainsKey(missionKey))
                continue;

            var state = GetMissionState(missionKey).state;
            if (state == MissionState.Receivable)
                keyList.Add(missionKey);
        }

        return keyList;
    }
}
