/*
 * Picks the active enquete schedule and works out the player's participation state. The schedule
 * lookups shift UTC now back by startClock hours and test the shifted time against each schedule's
 * dateFrom–dateTo window; if no window matches, they fall back to the last schedule, so shcedules
 * needs at least one entry. GetEnqueteState combines whether the current hour is in playing time
 * with whether the account's stored selection falls on the same day.
 */
using System;
using System.Collections.Generic;

public class EnqueteShcedulePrototype
{
    public string tc;
    public string tc_title;
    public string bg;
    public string directing;
    public List<string> npcAnis;
    // json에 있는 at을 변경하는 timePhase는 dateFrom으로 간다
    public DateTime dateFrom;
    public DateTime dateTo;
}

public class EnqueteRewardPrototype
{
    public int rank;
    public List<CReward> rewards;
}

public class CEnqueteDefinition
{
    public int startClock;
    public int endClock;
    public List<EnqueteShcedulePrototype> shcedules;
    public List<EnqueteRewardPrototype> reward;

    public string GetCurrentTcId()
    {
        return GetCurrentEnqueteInfo().tc;
    }

    public EnqueteShcedulePrototype GetCurrentEnqueteInfo()
    {
        DateTime now = DateTime.UtcNow;

        for (int i = 0; i < shcedules.Count; ++i)
        {
            // With startClock 9, a UTC time of 08:00 is tested as 23:00 of the previous day.
            if (Util.IsTimeWithinRange(now.AddHours(-Def.enqueteDefinition.startClock), shcedules[i].dateFrom, shcedules[i].dateTo))
            {
                return shcedules[i];
            }
        }
        // 못찾음 마지막것으로
        return shcedules[shcedules.Count - 1];
    }

    public EnqueteShcedulePrototype GetNextEnqueteInfo()
    {
        DateTime now = DateTime.UtcNow;

        // The loop stops one entry early so i + 1 stays in range; if the active window is the last
        // one, the last schedule is returned.
        for (int i = 0; i < shcedules.Count - 1; ++i)
        {
            if (Util.IsTimeWithinRange(now.AddHours(-Def.enqueteDefinition.startClock), shcedules[i].dateFrom, shcedules[i].dateTo))
            {
                return shcedules[i + 1];
            }
        }

        // 못찾음 마지막것으로
        return shcedules[shcedules.Count - 1];
    }

    public bool IsEnquetePlayingTime()
    {
        // Uses the hour of SyncNow in a half-open range: with startClock 9 and endClock 21, 9:00
        // through 20:59 count as playing time.
        DateTime now = Util.SyncNow;
        bool result = now.Hour >= Def.enqueteDefinition.startClock && now.Hour < Def.enqueteDefinition.endClock;

        return result;
    }

    public EnqueteState GetEnqueteState()
    {
        bool isEnquetePlayingTime = Def.enqueteDefinition.IsEnquetePlayingTime();

        if (GameData.Account.selectedEnqueteDT.IsNull())
        {
            if (isEnquetePlayingTime)
            {
                return EnqueteState.CanJoin;
            }
            else
            {
                return EnqueteState.WaitJoin;
            }
        }
        else
        {
            // On the same day as the stored selection, the result is pending during playing hours
            // and receivable outside them; on any other day, the state is the same as having no
            // selection.
            int dayDiff = Util.GetDayDiffBasedOnZeroKST(Util.SyncUtcNow, GameData.Account.selectedEnqueteDT, Def.enqueteDefinition.startClock);
            if (dayDiff == 0)
            {
                if (isEnquetePlayingTime)
                {
                    return EnqueteState.WaitResult;
                }
                else
                {
                    return EnqueteState.CanReceive;
                }
            }
            else
            {
                if (isEnquetePlayingTime)
                {
                    return EnqueteState.CanJoin;
                }
                else
                {
                    return EnqueteState.WaitJoin;
                }
            }
        }
    }
}
