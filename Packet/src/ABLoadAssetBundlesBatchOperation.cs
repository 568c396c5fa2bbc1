/*
 * Downloads a list of bundles, with their dependencies, in stages kept in assetBundlesInfoAtStage.
 * The first stage downloads the bundles that are not yet cached. The second stage, added only when
 * PreloadOption is Normal, loads every bundle as resident. ABManager calls Update each frame, and
 * Update re-requests every bundle of the current stage until all of them report finished.
 */
using System.Collections.Generic;

// Downloads a set of bundles (with their dependencies) into the disk cache, then, with ABPreloadOption.Normal,
// reads them into memory to stay. Waits while isBlocked.
public class ABLoadAssetBundlesBatchOperation : ABManager.ABOperation
{
	public class AssetBundlesInfo
	{
		public ABManager.LoadingStage stage;
		public List<string> assetBundleNames;

		public AssetBundlesInfo(ABManager.LoadingStage stage, List<string> assetBundleNames)
		{
			this.stage = stage;
			this.assetBundleNames = assetBundleNames;
		}
	}

	public List<AssetBundlesInfo> assetBundlesInfoAtStage = new List<AssetBundlesInfo>();
	public bool isBlocked;
	private int curStage;
	private int finishedCount;

	public ABLoadAssetBundlesBatchOperation(List<string> assetBundleNames, bool isBlocked)
	{
		this.isBlocked = isBlocked;
		List<string> all = ABManager.WithDependencies(assetBundleNames);
		ABManager.ForgetFailures(all);
		// The Download list is fixed at construction, so it only holds bundles that were uncached
		// then, in dependency order.
		assetBundlesInfoAtStage.Add(new AssetBundlesInfo(ABManager.LoadingStage.Download, all.FindAll(name => !ABManager.IsCached(name))));
		if (ABManager.PreloadOption == ABPreloadOption.Normal)
		{
			assetBundlesInfoAtStage.Add(new AssetBundlesInfo(ABManager.LoadingStage.Load, all));
		}
	}

	public override bool isDone
	{
		// There is always at least one stage, so isDone starts false and turns true only after the
		// last stage.
		get { return curStage >= assetBundlesInfoAtStage.Count; }
	}

	public override bool Update()
	{
		// Returning true keeps the operation in the manager's list without requesting anything
		// until the caller clears isBlocked.
		if (isBlocked)
		{
			return true;
		}
		while (!isDone)
		{
			AssetBundlesInfo info = assetBundlesInfoAtStage[curStage];
			finishedCount = 0;
			foreach (string name in info.assetBundleNames)
			{
				bool finished = info.stage == ABManager.LoadingStage.Download ? ABManager.RequestDownload(name) : ABManager.RequestLoad(name, true);
				finishedCount += finished ? 1 : 0;
			}
			// RequestDownload and RequestLoad also count failed or unknown bundles as finished, so
			// a stage never waits on them. A stage that is complete, or empty, moves on within the
			// same call.
			if (finishedCount < info.assetBundleNames.Count)
			{
				return true;
			}
			curStage++;
		}
		return false;
	}

	public ABManager.LoadingStage GetCurStage()
	{
		// Clamped so that, once done, the last stage is reported rather than indexing past the
		// end.
		return assetBundlesInfoAtStage[System.Math.Min(curStage, assetBundlesInfoAtStage.Count - 1)].stage;
	}

	public int GetFinishedCountAtCurStage()
	{
		return isDone ? GetTotalCountAtCurStage() : finishedCount;
	}

	public int GetTotalCountAtCurStage()
	{
		return assetBundlesInfoAtStage[System.Math.Min(curStage, assetBundlesInfoAtStage.Count - 1)].assetBundleNames.Count;
	}
}
