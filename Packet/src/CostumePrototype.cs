using System.Collections.Generic;

public class CostumePrototype
{
	public string type;			// part category: ub, lb, lbub, hr, ft, face, skinColor, tattoo ...
	public string category;		// shop category when it differs from type (e.g. coupon)
	public Gender gender;
	public int grade;
	public int lev;
	public List<CostumeStatPrototype> stats;
	public List<string> tag;
	public List<string> part;
	public List<int?> dyeCnt;	// dyeable pixel count per palette slot, null when the slot can't be dyed
	public DyeType dyeType;
	public string setId;		// filled by CCostumeDefinition from its setList

	public bool IsEnsureCategory(string category)
	{
		// A null category falls back to type, so type "ub" with no category matches "ub".
		return (this.category ?? type) == category;
	}

	public bool IsFaceCostume()
	{
		return type == "face";
	}
}
