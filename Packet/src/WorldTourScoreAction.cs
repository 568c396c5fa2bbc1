/// <summary>
/// Four score actions, with default values 0 to 3.
/// </summary>
public enum WorldTourScoreAction
{
	TotScore,
	StatScore,
	CondCnt,
	ClothesCnt,
}
