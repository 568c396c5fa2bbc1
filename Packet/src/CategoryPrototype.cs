/// <summary>
/// One row of the category table; GetCategory feeds the dress-room lists.
/// </summary>
public class CategoryPrototype : CategoryListItemAdapter
{
	public string category;		// the key of the table, filled by CCostumeDefinition
	public string anim_w;
	public string anim_m;
	public bool hasStat;
	public bool hasDurability;
	public int maxStat;
	public CostumeScoreType scoreType;

	public string GetCategory()
	{
		return category;
	}
}
