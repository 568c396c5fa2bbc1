/// <summary>
/// Keeps one cache of loaded Unity objects for each AssetWhere value and fills those caches.
/// Callers queue requests with AddRequest. LoadAsync then turns each request into an AssetRequest,
/// taken from the cache, from ABManager for AssetBundle or from Resources otherwise, and starts the
/// _LoadImpl coroutine. That coroutine polls every frame and stores finished assets in the cache.
/// Once no requests remain, it marks the returned LoadingFuture done and runs its callback.
/// GetAsset reads only what is already cached, while GetAssetNow loads synchronously when the cache
/// has no usable entry.
/// </summary>
public class CachedAsset : MonoSingleton<CachedAsset>
{
    /// <summary>
    /// Handle that LoadAsync returns; its requests list is the same list _LoadImpl walks, and
    /// _LoadImpl removes entries from it as they finish.
    /// </summary>
    public class LoadingFuture
    {
        internal System.Collections.Generic.List<AssetRequest> requests;
        internal System.Action completeCallback;

        public bool IsDone { get; internal set; }

        public float Progress
        {
            // Gives the fraction of listed requests that report isDone, so 1 done out of 4 gives
            // 0.25; an empty list counts as fully done and returns 1.
            get
            {
                var total = requests.Count;
                var amount = 0f;

                if (total == 0)
                    return 1;

                foreach (var elem in requests)
                    amount += (elem.isDone ? 1 : 0);

                return amount / total;
            }
        }

        internal LoadingFuture(System.Collections.Generic.List<AssetRequest> requests, System.Action completeCallback)
        {
            this.requests = requests;
            this.completeCallback = completeCallback;
            IsDone = false;
        }
    }

    private static System.Action<UnityEngine.Object> bew;

    /// <summary>
    /// The constructor fills this with one cache for every AssetWhere value and Reset only empties
    /// them, so indexing it by any enum value finds an entry.
    /// </summary>
    private System.Collections.Generic.Dictionary<AssetWhere, LRUCache.LRULimitedCache<string, UnityEngine.Object>> loadedAsset
        = new System.Collections.Generic.Dictionary<AssetWhere, LRUCache.LRULimitedCache<string, UnityEngine.Object>>();

    /// <summary>
    /// Requests queued by AddRequest wait here for the next LoadAsync, which empties the list.
    /// </summary>
    private System.Collections.Generic.List<AssetLoadingInfo> requestLists = new System.Collections.Generic.List<AssetLoadingInfo>();

    private System.Collections.Generic.List<LoadingFuture> loadingTasks = new System.Collections.Generic.List<LoadingFuture>();

    public CachedAsset()
    {
        foreach (AssetWhere res in System.Enum.GetValues(typeof(AssetWhere)))
        {
            loadedAsset.Add(res, new LRUCache.LRULimitedCache<string, UnityEngine.Object>(100, 0, asset => { ResourceUnloadManager.AddCount(); }));
        }
    }

    public void SetCacheSize(AssetWhere where, int capacity, long limitBytes)
    {
        // Only the cache for the given source changes; the caches for other sources keep their
        // settings.
        loadedAsset[where].SetCapacity(capacity);
        loadedAsset[where].SetLimitBytes(limitBytes);
    }

    public void Reset()
    {
        // Queued requests in requestLists are not cleared here and stay for the next LoadAsync.
        loadingTasks.Clear();

        foreach (AssetWhere res in System.Enum.GetValues(typeof(AssetWhere)))
        {
            loadedAsset[res].clear();
        }
    }

    public void AddRequest(AssetWhere where, string assetName, System.Type type = null)
    {
        // A null type becomes UnityEngine.Object, so the load accepts any kind of asset.
        requestLists.Add(new AssetLoadingInfo(where, assetName, type ?? typeof(UnityEngine.Object)));
    }

    public void AddRequest(System.Collections.Generic.List<AssetLoadingInfo> assetNames)
    {
        requestLists.AddRange(assetNames);
    }

    public LoadingFuture LoadAsync(System.Action completeCallback = null)
    {
        // When nothing is queued, the callback runs at once and no future is returned, so callers
        // must handle a null result.
        if (requestLists.IsNullOrEmpty())
        {
            completeCallback.CallIfNotNull();
            return null;
        }

        System.Collections.Generic.List<AssetRequest> loadList = new System.Collections.Generic.List<AssetRequest>();

        foreach (var elem in requestLists)
        {
            // An asset that is already cached is wrapped directly instead of being loaded again.
            if (loadedAsset[elem.where].contains(elem.assetName))
            {
                loadList.Add(new AssetRequest(elem.where, elem.assetName, loadedAsset[elem.where].get(elem.assetName)));
            }
            else if (elem.where == AssetWhere.AssetBundle)
            {
                loadList.Add(new AssetRequest(elem.where, elem.assetName, ABManager.LoadAssetAsync(elem.assetName, elem.type)));
            }
            else
            {
                loadList.Add(new AssetRequest(elem.where, elem.assetName, UnityEngine.Resources.LoadAsync(elem.assetName, elem.type)));
            }

        }
        // The queue is emptied so the next batch starts fresh.
        requestLists.Clear();

        LoadingFuture future = new LoadingFuture(loadList, completeCallback);
        StartCoroutine(_LoadImpl(future));

        return future;
    }

    System.Collections.IEnumerator _LoadImpl(LoadingFuture future)
    {
        do
        {
            // The loop walks backwards so that RemoveAt does not shift entries that are still to
            // be checked.
            for (int i = future.requests.Count - 1; i >= 0; --i)
            {
                var request = future.requests[i];
                if (request != null && request.isDone)
                {
                    loadedAsset[request.where].add(request.assetName, request.asset);
                    future.requests.RemoveAt(i);
                }
            }

            // The loop waits a frame before checking the condition, so completion is reported no
            // earlier than the next frame, even when every asset was already cached.
            yield return 0;
        } while (!future.requests.IsNullOrEmpty());

        future.IsDone = true;
        future.completeCallback.CallIfNotNull();
    }

    public T GetAsset<T>(AssetWhere where, string assetName)
        where T : UnityEngine.Object
    {
        // Throws for a name that was never loaded into this source's cache or is no longer in it.
        if (!loadedAsset[where].contains(assetName))
        {
            throw new System.Exception(string.Format("Resource {0} is never requested to load or too many requests at a time", assetName));
        }

        // A cached object of a different type comes back as null.
        return loadedAsset[where].get(assetName) as T;
    }
    public T GetAssetNow<T>(AssetWhere where, string assetName, bool willCaching = true)
        where T : UnityEngine.Object
    {
        // A cached entry that is null or of the wrong type falls through to a fresh synchronous
        // load.
        if (loadedAsset[where].contains(assetName))
        {
            var ret = loadedAsset[where].get(assetName) as T;
            if (ret != null)
                return ret;
        }

        UnityEngine.Object asset = null;

        // Assets that ABManager reports as residing load from the bundle manager; all others load
        // from Resources.
        if (ABManager.IsAssetResiding(assetName))
        {
            asset = ABManager.LoadAsset(assetName, typeof(T));
            // For names that Util.CustomEndsWith says end in "@it", an instantiated copy is
            // returned, and every Text component under it, inactive ones included, gets the main
            // UI font.
            if (asset != null && asset is UnityEngine.GameObject && Util.CustomEndsWith(assetName, "@it"))
            {
                asset = UnityEngine.Object.Instantiate(asset as UnityEngine.GameObject) as UnityEngine.Object;
                UnityEngine.UI.Text[] texts = (asset as UnityEngine.GameObject).GetComponentsInChildren<UnityEngine.UI.Text>(true);
                for (int i = 0; i < texts.Length; ++i)
                {
                    texts[i].font = UI.instance._mainFont;
                }
            }
        }
        else
        {
            asset = UnityEngine.Resources.Load(assetName, typeof(T));
        }

        // With caching on, later calls return this same object, so for "@it" assets they all share
        // one instance.
        if (willCaching)
        {
            this.loadedAsset[where].add(assetName, asset);
        }

        return asset as T;
    }
}
