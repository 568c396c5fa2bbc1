// 8 kinds (QuizEventContestPanel picks Random.Range(0, 8)); the code names none of them.
public enum CostumeStatType
{
	/// <summary>
	/// Labels come from ST via ToString, so renaming a member changes its text key.
	/// </summary>
	stat0,
	stat1,
	stat2,
	stat3,
	stat4,
	stat5,
	stat6,
	stat7,
}
