/// <summary>
/// Holds one queued load request: the source to load from, the asset name and the type that
/// CachedAsset.AddRequest stores for LoadAsync.
/// </summary>
public class AssetLoadingInfo
{
    public AssetWhere where;
    public string assetName;
    public System.Type type;

    public AssetLoadingInfo(AssetWhere where, string assetName, System.Type type)
    {
        this.where = where;
        this.assetName = assetName;
        this.type = type;
    }

    public static AssetLoadingInfo Make(AssetWhere where, string assetName, System.Type type)
    {
        return new AssetLoadingInfo(where, assetName, type);
    }

}
