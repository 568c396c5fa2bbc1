/// <summary>
/// Three preferred dance sync speeds: Faster, Mid and Slower.
/// </summary>
public enum DanceSyncPreference
{
	Faster,
	Mid,
	Slower,
}
