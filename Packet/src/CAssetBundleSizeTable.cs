using System.Collections.Generic;

// Resources "Definition/assetBundleSizeTable": per OS ("android", "ios", "standalonewindows") the byte size of each
// bundle and of its manifest (dots in names as '_', the manifest as name + "_manifest"); askMinSize in MB.
public class CAssetBundleSizeTable
{
	public int askMinSize;
	public Dictionary<string, Dictionary<string, int>> sizes = new Dictionary<string, Dictionary<string, int>>();

	// empty for an OS the table does not list
	public Dictionary<string, int> this[string os]
	{
		get
		{
			Dictionary<string, int> table;
			// A miss returns a new empty table each time, so writes to it never reach sizes.
			return sizes.TryGetValue(os, out table) ? table : new Dictionary<string, int>();
		}
	}
}
