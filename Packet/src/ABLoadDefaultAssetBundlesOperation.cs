// The batch of bundles the manifest marks as default; it waits (isBlocked) until the player agrees to the download.
public class ABLoadDefaultAssetBundlesOperation : ABLoadAssetBundlesBatchOperation
{
	/// <summary>
	/// Starts blocked: Update does nothing until isBlocked is cleared.
	/// </summary>
	public ABLoadDefaultAssetBundlesOperation() : base(ABManager.DefaultAssetBundleNames, true)
	{
	}
}
