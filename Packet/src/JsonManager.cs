/*
 * Loads text assets through ABManager, deserializes them to the requested type and caches the
 * results by name.
 */
using UnityEngine;
using LRUCache;

public class JsonManager : Singleton<JsonManager>
{
	private LRUCache<string, object> cache = new LRUCache<string, object>(512);
	
	public T Get<T>(string assetName) where T : class
	{
		T res = cache.get(assetName) as T;
		// An entry cached as another type casts to null and is loaded again.
		if (res != null)
			return res;
		TextAsset persetTxt = ABManager.LoadAsset(assetName + ".txt") as TextAsset;
		// A missing asset is not cached, so every later call tries the load again.
		if (persetTxt == null) return null;
		res = JsonMapper.Deserialize<T>(persetTxt.text);
		cache.add(assetName, res);
		return res;
	}
}
