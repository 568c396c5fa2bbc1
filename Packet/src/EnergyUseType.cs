/// <summary>
/// Kinds of energy use: Single or Contest.
/// </summary>
public enum EnergyUseType
{
	Single,
	Contest,
}
