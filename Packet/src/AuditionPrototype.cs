using System.Collections.Generic;

/// <summary>
/// One audition's definition. tc[0] selects the stage and the NPC costume files.
/// </summary>
public class AuditionPrototype
{
	public string bg;
	public List<string> tc;								// taste catch keys, the first is the theme
	public float unitScore;								// score per grade step
	public int minStatGauge;
	public int maxStatGauge;
	public List<int> maxBonusGauge;
	public float badConceptPenalty;
	public Dictionary<int, List<string>> photoTimeNote;
	public List<string> photoTimeAni;
}
