/// <summary>
/// Whether an audition reward condition is checked by rank or by percent.
/// </summary>
public enum RewardAuditionCoditionType
{
	rank,
	percent,
}
