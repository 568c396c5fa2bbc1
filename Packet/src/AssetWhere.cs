/// <summary>
/// Tells asset loads such as CachedAsset.GetAssetNow where to read from: an asset bundle or
/// resources.
/// </summary>
public enum AssetWhere
{
	AssetBundle,
	Resource,
}
