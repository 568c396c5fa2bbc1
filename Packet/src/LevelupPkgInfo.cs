using System.Collections.Generic;

/// <summary>
/// a value type, but copies still share the one status list.
/// </summary>
public struct LevelupPkgInfo
{
	public List<bool> status; // slot index => reward received
}
