/// <summary>
/// Two flip options, None and InnerOnly; the enum carries no behavior itself.
/// </summary>
public enum ConsiderFlip
{
	None,
	InnerOnly,
}
