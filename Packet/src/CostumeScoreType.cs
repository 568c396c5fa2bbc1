/// <summary>
/// Two score types for a category; the @ lets the keyword base serve as a name.
/// </summary>
public enum CostumeScoreType
{
	@base,
	acc,
}
