/*
 * Data shapes for the taste catch mode, which Def fills by deserializing JSON into
 * CTasteCatchDefinition and CTasteCatchST.
 */
using System.Collections.Generic;

public class TasteCatchBonusScorePrototype
{
	public string cond;
	public int rat;
}

public class TasteCatchStagePrototype
{
	public int needCondCnt;
	public List<CostumeStatType> statScore;
	public List<TasteCatchBonusScorePrototype> bonusScore;
	public List<string> npcFbx;
	public string[] npcAnis;
	public List<string> badConcepts;
}

public class TasteCatchConditionPrototype
{
	public string code;
	public List<string> tag;
	/// <summary>
	/// Entries are untyped, so each one holds whatever JSON value the definition supplies.
	/// </summary>
	public List<object> param;
	public string iconType;
	public string information;
}

/// <summary>
/// Two instances exist, one per gender; Def.tasteCatchDefinition picks one by the character's
/// gender, and GetTasteCatchDefinition picks one by the string "w".
/// </summary>
public class CTasteCatchDefinition
{
	public bool limitStatMax;
	public int limitStatBaseVal;
	public Dictionary<string, TasteCatchStagePrototype> tasteCatchs;
	public Dictionary<string, TasteCatchConditionPrototype> conditions;
	public Dictionary<string, List<string>> npcResultTalk;
}

public class CTasteCatchST
{
	public Dictionary<string, string> tasteCatchTitles;
	public Dictionary<string, string> contestTitles;
	public Dictionary<string, string> conditionInfos;
	public Dictionary<string, string> conditionText;
}
