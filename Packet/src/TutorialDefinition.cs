/*
 * Data shapes for tutorials: CTutorialDefinition holds tutorial entries, starting stage outfits
 * and sample data that reuses roulette and contest types, while CTutorialST holds the step lists
 * for each phase, whose metas carry a type, focus flags and a text param.
 */
using System.Collections.Generic;



public class CTutorialDefinition
{
	public class Condition
	{
		public string preTID;

		public int level;
	}

	public class TutorialPrototype
	{
		public bool enable;

		public bool repeat;

		public int repeatCount;

		public Condition condition;

		public List<string> phase;
	}

	public class StageInitDressPrototype
	{
		public List<string> wear;

		public List<string> bag;
	}

	public class PictorialInfoPrototype
	{
		public string imageName;
      
      	public string accountName;
      
      	public string characterName;
	}

	public Map<TutorialPrototype> tutorial;

	public Map<StageInitDressPrototype> stageInitDress;

	public List<PictorialInfoPrototype> pictorialAppraisal;

	public Map<PictorialInfoPrototype> pictorialAppraisalRank;

	public List<CRouletteDefinition.RoulettesPrototype> roulettes;

	public CContestDefinition.ContestScheduleDetailInnerPrototype contestSchedule;
}

public class CTutorialST
{
	public enum MetaType
	{
		undefined,
		ring,
		box,
		curtain,
		finger,
		hard_finger,
		animation,
		click,
		signal,
		coroutine
	}

	public class MetaPrototype
	{
		public MetaType type;

		public bool focus;

		public bool focusAnim;

		public string pos;

		public string param;

		/// <summary>
		/// True when the trimmed param is wrapped in parentheses, as in "(1, 2)"; a null or empty
		/// param gives false.
		/// </summary>
		public bool CheckParamIsVector()
		{
			return (param.IsNullOrEmpty() == false) && param.Trim().StartsWith("(") && param.Trim().EndsWith(")");
		}

		/// <summary>
		/// A param containing a comma counts as a list only if it is not a vector, so "(1, 2)" is a
		/// vector and "a,b" is a list.
		/// </summary>
		public bool CheckParamIsList()
		{
			return (param.IsNullOrEmpty() == false) && (CheckParamIsVector() == false) && param.Contains(',');
		}
	}

	public class PhaseStepPrototype
	{
		public string text;

		public string pos;

		public string rabbitPos;

		public List<MetaPrototype> metas;
	}

	public Map<List<PhaseStepPrototype>> phase;
}
