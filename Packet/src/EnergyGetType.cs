/// <summary>
/// How energy was gained: as a reward or by levelling up.
/// </summary>
public enum EnergyGetType
{
	Reward,
	Levelup,
}
