using System;
using System.Collections.Generic;

public class CContestDefinition
{
	public class ContestScheduleDetailInnerPrototype
	{
		public string tasteCatch;	// taste catch key of the contest
		public string titleTC;		// taste catch key whose title is shown
		public string bg;
		public string directing;	// key of Def.avatarUiDirecting.directing
		public string ingameRew;	// key of rewards
	}

	public class ContestSchedulePrototype
	{
		public DateTime dateFrom;
		public DateTime dateTo;
		public List<ContestScheduleDetailInnerPrototype> details;	// one contest an hour, in turn
	}

	public class AnimPrototype
	{
		public string winningAnim;
		public string losingAnim;
		public string winnerCeremonyAnim;
		public string resultHappyAnim;
		public string resultSadAnim;
	}

	public int maxUserCnt;
	public int maxRealUserCnt;
	public int finalUserCnt;
	public int roomWaitingSecs;
	public int finalElectionDecisionMakingSecs;
	public float chatDisplaySecs;
	public int bonusBoxOpen;
	public float scoreStat;
	public float scoreBonus;
	public AnimPrototype anim;
	public Dictionary<string, List<List<CReward>>> rewards;	// ingameRew -> rewards by final rank - 1
	public List<ContestSchedulePrototype> schedules;

	public ContestScheduleDetailInnerPrototype GetCurrentAppliedContestInfo(DateTime now)
	{
		// Later schedules win where ranges overlap, and dateTo is exclusive. Throws when none
		// covers now.
		for (int i = schedules.Count - 1; i >= 0; --i)
		{
			if (schedules[i].dateFrom <= now && now < schedules[i].dateTo)
			{
				var details = schedules[i].details;
				// One detail per hour in rotation: with 3 details, 14:xx gives 14 % 3 = 2. An
				// empty details list throws.
				return details[now.Hour % details.Count];
			}
		}
		throw new Exception("can't find applied contest schedule!");
	}
}
