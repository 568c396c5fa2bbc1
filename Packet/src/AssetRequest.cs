// One asset CachedAsset waits for: already at hand, loading from an asset bundle, or loading from Resources.
public class AssetRequest
{
	public readonly AssetWhere where;
	public readonly string assetName;
	private readonly UnityEngine.Object directAsset;
	private readonly ABManager.ABLoadAssetOperation bundleRequest;
	private readonly UnityEngine.ResourceRequest resourceRequest;

	public AssetRequest(AssetWhere where, string assetName, UnityEngine.Object asset)
	{
		this.where = where;
		this.assetName = assetName;
		directAsset = asset;
	}

	public AssetRequest(AssetWhere where, string assetName, ABManager.ABLoadAssetOperation request)
	{
		this.where = where;
		this.assetName = assetName;
		bundleRequest = request;
	}

	public AssetRequest(AssetWhere where, string assetName, UnityEngine.ResourceRequest request)
	{
		this.where = where;
		this.assetName = assetName;
		resourceRequest = request;
	}

	public bool isDone
	{
		get
		{
			// A bundle request counts as done once its operation finishes, even when the asset is
			// null.
			if (bundleRequest != null)
			{
				return bundleRequest.isDone;
			}
			// A request holding its asset directly is done at once.
			return resourceRequest == null || resourceRequest.isDone;
		}
	}

	public UnityEngine.Object asset
	{
		get
		{
			if (bundleRequest != null)
			{
				return bundleRequest.asset;
			}
			// Falls back to the asset given at construction, which may be null.
			return resourceRequest != null ? resourceRequest.asset : directAsset;
		}
	}
}
