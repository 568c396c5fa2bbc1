/// <summary>
/// Loads lia objects and their meta info by asset name and caches them. Unless HD lia is on, every
/// name gets the suffix "!sd". GetLiaObjectAsync returns a cache hit directly. Otherwise it builds
/// an ABLoadAssetOperationEx that tries the prefab, then an alternative prefab, then objects built
/// from a JSON text asset, and its done callback stores the result in the LRU cache. Objects built
/// from JSON are cached as well, and runtime-generated objects evicted from the cache are destroyed
/// ten seconds later. GetLiaMeta loads meta synchronously, records null on failure and starts an
/// async check that may fill the store later.
/// </summary>
public class LiaManager
{
    /// <summary>
    /// Every entry removed from this cache passes through OnRemoveLiaObject; null values are stored
    /// for failed loads.
    /// </summary>
    private static LRUCache.LRULimitedCache<string, LiaBase> liaCache = new LRUCache.LRULimitedCache<string, LiaBase>(96, 0, OnRemoveLiaObject);
    /// <summary>
    /// A null value records a failed synchronous lookup, so later calls return null without loading
    /// again until the async check replaces it.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, LiaMetaInfo> liaMetaStore = new System.Collections.Generic.Dictionary<string, LiaMetaInfo>();

    public static void ClearCache()
    {
        liaCache.clear();
    }

    public static void SetCacheSize(int capacity, long limitBytes)
    {
        liaCache.SetCapacity(capacity);
        liaCache.SetLimitBytes(limitBytes);
    }

    /// <summary>
    /// Null entries, which stand for failed loads, need no cleanup. Objects built at runtime from
    /// JSON stay alive for ten seconds after eviction before they are destroyed.
    /// </summary>
    private static void OnRemoveLiaObject(LiaBase lia)
    {
        if (lia == null)
        {
            return;
        }
        UnityEngine.GameObject obj = lia.gameObject;
        if (obj.IsRuntimeGeneratedLiaObject())
        {
            MonoSingleton<GlobalSingleton>.instance.StartCoroutine(DelayedDestroy(obj, 10f));
        }
        if (lia is Lia)
        {
            ResourceUnloadManager.AddCount();
        }
    }

    private static System.Collections.IEnumerator DelayedDestroy(UnityEngine.GameObject obj, float secondsAfter = 10.0F)
    {
        yield return new UnityEngine.WaitForSeconds(secondsAfter);
        UnityEngine.Object.DestroyImmediate(obj);
    }

    public static ABLoadAssetOperationEx GetLiaObjectAsync(string assetName, string alternativeAssetName = null)
    {
        // For example "hair01" becomes "hair01!sd", and the alternative name gets the same suffix
        // so both resolve alike.
        if (!GlobalSingleton.useHDLia)
        {
            assetName += "!sd";
            if (alternativeAssetName != null)
            {
                alternativeAssetName += "!sd";
            }
        }
        ABLoadAssetOperationEx operation = new ABLoadAssetOperationEx();
        // contains is used instead of testing get for null because a null value is a valid cached
        // result; it gives a direct null.
        if (liaCache.contains(assetName))
        {
            LiaBase cached = liaCache.get(assetName);
            return operation.SetDirect(cached == null ? null : cached.gameObject);
        }
        string assetFileName = assetName + ".prefab";
        // The bundle is looked up from the primary name only; the alternative prefab is loaded
        // from that same bundle.
        string bundleName = ABManager.FindAssetBundleNameForAvatarTexture(assetFileName);
        operation.SetOperationFunc(() => ABManager.LoadAssetAsync(bundleName, assetFileName, typeof(UnityEngine.GameObject)));
        operation.SetOperationFuncForAlternative(() => ABManager.LoadAssetAsync(bundleName, alternativeAssetName + ".prefab", typeof(UnityEngine.GameObject)));
        // MakeLiaObjFromJson returns null for a null name, so without an alternative name only the
        // primary JSON is tried.
        operation.SetFailDoneFunction(() => MakeLiaObjFromJson(assetName) ?? MakeLiaObjFromJson(alternativeAssetName));
        // A GameObject without a LiaBase is rejected, which triggers a retry. A null result is
        // accepted and cached, so later requests for this name return null directly. The entry is
        // keyed by the primary name even when the alternative produced it.
        operation.SetDoneCallback(obj =>
        {
            UnityEngine.GameObject go = obj as UnityEngine.GameObject;
            if (go != null && go.GetComponent<LiaBase>() == null)
            {
                return false;
            }
            liaCache.add(assetName, go == null ? null : go.GetComponent<LiaBase>());
            return true;
        });
        return operation;
    }

    public static LiaMetaInfo GetLiaMeta(string assetName)
    {
        if (!GlobalSingleton.useHDLia)
        {
            assetName += "!sd";
        }
        // Meta entries are keyed by the meta name derived from the (suffixed) asset name.
        assetName = Lia.LiaMetaName(assetName);
        if (liaMetaStore.ContainsKey(assetName))
        {
            return liaMetaStore[assetName];
        }
        string assetFileName = assetName + ".prefab";
        string bundleName = ABManager.FindAssetBundleNameForAvatarTexture(assetFileName);
        UnityEngine.GameObject obj = ABManager.LoadAsset(bundleName, assetFileName, null) as UnityEngine.GameObject;
        if (obj != null)
        {
            LiaMetaInfo loaded = new LiaMetaInfo(obj.GetComponent<LiaMeta>());
            liaMetaStore[assetName] = loaded;
            return loaded;
        }
        obj = MakeLiaObjFromJson(assetName);
        if (obj == null)
        {
            // The null marks the name as tried; the coroutine may still replace it with real meta
            // info.
            liaMetaStore[assetName] = null;
            MonoSingleton<GlobalSingleton>.instance.StartCoroutine(CheckLiaMetaByAsync(assetName));
            return null;
        }
        LiaMetaInfo made = new LiaMetaInfo(obj.GetComponent<LiaMeta>());
        liaMetaStore[assetName] = made;
        return made;
    }

    /// <summary>
    /// Polls isDone once per frame. Only a GameObject carrying LiaMeta updates the store; one
    /// without it is rejected and loaded again, and a null result leaves the recorded null.
    /// </summary>
    private static System.Collections.IEnumerator CheckLiaMetaByAsync(string assetName)
    {
        ABLoadAssetOperationEx ar = new ABLoadAssetOperationEx();
        string assetFileName = assetName + ".prefab";
        string bundleName = ABManager.FindAssetBundleNameForAvatarTexture(assetFileName);
        ar.SetOperationFunc(() => ABManager.LoadAssetAsync(bundleName, assetFileName, typeof(UnityEngine.GameObject)));
        ar.SetDoneCallback(obj =>
        {
            UnityEngine.GameObject go = obj as UnityEngine.GameObject;
            if (go != null)
            {
                if (go.GetComponent<LiaMeta>() == null)
                {
                    return false;
                }
                liaMetaStore[assetName] = new LiaMetaInfo(go.GetComponent<LiaMeta>());
            }
            return true;
        });
        while (!ar.isDone)
        {
            yield return 0;
        }
    }

    /// <summary>
    /// Builds objects from the JSON text asset for assetName and returns the one whose key equals
    /// assetName, or null. The text name drops everything from the last '%': "abc%2" reads
    /// "abc.txt". If the JSON only points to an internal reference layer, the method recurses with
    /// that layer name. Each built object is renamed to its key, marked as runtime-generated and
    /// cached, including ones not returned.
    /// </summary>
    public static UnityEngine.GameObject MakeLiaObjFromJson(string assetName)
    {
        if (assetName == null)
        {
            return null;
        }
        string bundleName = ABManager.FindAssetBundleNameForAvatarTexture(assetName);
        int percentIndex = assetName.LastIndexOf('%');
        string baseName = percentIndex >= 0 ? assetName.Substring(0, percentIndex) : assetName;
        string jsonFileName = baseName + ".txt";
        UnityEngine.TextAsset json = ABManager.LoadAsset(bundleName, jsonFileName, null) as UnityEngine.TextAsset;
        if (json == null)
        {
            return null;
        }
        UnityEngine.GameObject result = null;
        LiaObjectMakeResult made = LiaObjectMaker.CreateLiaObject(null, json);
        if (made.irefLayerName != null)
        {
            return MakeLiaObjFromJson(made.irefLayerName);
        }
        foreach (System.Collections.Generic.KeyValuePair<string, UnityEngine.GameObject> pair in made.objs)
        {
            pair.Value.name = pair.Key;
            pair.Value.SetAsRuntimeGeneratedLiaObject();
            liaCache.add(pair.Key, pair.Value.GetComponent<LiaBase>());
            if (pair.Key == assetName)
            {
                result = pair.Value;
            }
        }
        return result;
    }
}
