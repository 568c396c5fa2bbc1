/// <summary>
/// Two dance sync modes, Flexible and ForceSync, with no behavior here.
/// </summary>
public enum DanceSyncMode
{
	Flexible,
	ForceSync,
}
