using System.Collections.Generic;

// a boast posted to the family chat (sent as the msg of a Boast talk element)
public class CFamilyBoastElement
{
	public BoastType type;
	/// <summary>
	/// Who celebrated this boast; its Count is shown as the celebrate count.
	/// </summary>
	public List<string> celebrateIds;

	// contest boast
	public Gender cGender;
	public List<CostumeInfo> cCostumes;
	public CostumeStatType cStat;
	public string[] cNpcAnis;

	// pictorial boast
	public string pUrl;
}
