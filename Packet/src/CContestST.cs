using System.Collections.Generic;

public class CContestST
{
	public Dictionary<Gender, List<string>> AINames;	// names of the bots in a contest
}
