/*
 * Audition settings: play count, grade cap, costs, the auditions by id and their schedules. The
 * current schedule is found with the synced UTC clock. From that schedule come the audition id for
 * a gender and then its prototype.
 */
using System;
using System.Collections.Generic;

public class CAuditionDefinition
{
	public class SchedulePrototype
	{
		public int dayKey;
		public DateTime startDate;
		public DateTime endDate;
		public string w;	// audition id for women
		public string m;	// audition id for men
	}

	public int playCnt;
	public int maxGrade;
	public Dictionary<string, int> cost;
	public Map<AuditionPrototype> auditions;
	public List<SchedulePrototype> schedules;

	public SchedulePrototype GetCurrentSchedule()
	{
		var now = Util.SyncUtcNow;
		// The search runs from the end, so when schedules overlap, the last listed one wins; the
		// end time is exclusive.
		for (int i = schedules.Count - 1; i >= 0; --i)
		{
			if (schedules[i].startDate <= now && now < schedules[i].endDate)
			{
				return schedules[i];
			}
		}
		// Every current-audition lookup here ends in this throw when no schedule covers now.
		throw new Exception("can't find applied audition schedule!");
	}

	public string GetCurrentAuditionId()
	{
		return GetCurrentAuditionId(GameData.Character.gender);
	}

	public string GetCurrentAuditionId(Gender gender)
	{
		var schedule = GetCurrentSchedule();
		// Any gender other than w gets the m audition.
		return (gender == Gender.w) ? schedule.w : schedule.m;
	}

	public AuditionPrototype GetAuditionInfo(string adId)
	{
		return auditions[adId];
	}

	public AuditionPrototype GetCurrentAuditionInfo()
	{
		return GetAuditionInfo(GetCurrentAuditionId());
	}

	public AuditionPrototype GetCurrentAuditionInfo(Gender gender)
	{
		return GetAuditionInfo(GetCurrentAuditionId(gender));
	}

	public DateTime GetCurrentAuditionEndTime()
	{
		return GetCurrentSchedule().endDate;
	}

	/// <summary>
	/// Gives the day key of the last schedule naming adId for either gender, or 0 when none does.
	/// </summary>
	public int GetDayKeyByAdId(string adId)
	{
		for (int i = schedules.Count - 1; i >= 0; --i)
		{
			if (schedules[i].w == adId || schedules[i].m == adId)
			{
				return schedules[i].dayKey;
			}
		}
		return 0;
	}
}
