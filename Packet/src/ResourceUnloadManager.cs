// Counts the assets dropped from the caches; once enough have piled up (or when forced) frees what nothing uses.
public static class ResourceUnloadManager
{
	private const int UNLOAD_THRESHOLD = 50;
	private static int count;

	public static void AddCount()
	{
		count++;
		if (count >= UNLOAD_THRESHOLD)
		{
			UnloadUnusedAssets(false);
		}
	}

	public static void UnloadUnusedAssets(bool force)
	{
		if (!force && count < UNLOAD_THRESHOLD)
		{
			return;
		}
		// Reset before unloading. A forced unload resets the count too.
		count = 0;
		ABManager.UnloadUnreferencedAssetBundles();
		UnityEngine.Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
}
