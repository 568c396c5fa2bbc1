/// <summary>
/// Sources of a reward bonus: new brand, level or fever.
/// </summary>
public enum RewardBonusType
{
	NewBrand,
	Level,
	Fever,
}
