/*
 * Reuses GameObjects per prefab. Spawn takes the most recently pooled instance of the prefab, or
 * instantiates a new one and records its prefab in prefabOf. Unspawn deactivates an instance made
 * here and parks it under a persistent root object; anything with no recorded prefab, or passed
 * with destroy set, is destroyed instead. The SpawnChild overloads spawn, then reparent and reset
 * the local position, rotation and scale; the resource and asset-bundle helpers load the prefab
 * first.
 */
using System.Collections.Generic;
using UnityEngine;

// Spawns GameObjects from prefabs and keeps unspawned ones for reuse.
public static class ObjectPool
{
	/// <summary>
	/// Maps each instance made by Spawn to its prefab; entries are removed only when Unspawn
	/// destroys an instance.
	/// </summary>
	private static Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();
	private static Dictionary<GameObject, List<GameObject>> pooled = new Dictionary<GameObject, List<GameObject>>();
	private static Transform poolRoot;

	// a prefab under Resources, e.g. "Prefab/UIPanel/" + panel name
	public static GameObject Spawn(string path)
	{
		return Spawn(Resources.Load<GameObject>(path));
	}

	public static GameObject Spawn(GameObject prefab)
	{
		GameObject go = null;
		List<GameObject> list;
		if (pooled.TryGetValue(prefab, out list))
		{
			// A pooled object destroyed elsewhere compares equal to null in Unity, so it is
			// dropped and the next one is tried.
			while (go == null && list.Count > 0)
			{
				go = list[list.Count - 1];
				list.RemoveAt(list.Count - 1);
			}
		}
		if (go == null)
		{
			go = (GameObject)Object.Instantiate(prefab);
			go.name = prefab.name;
			prefabOf[go] = prefab;
		}
		// Detaching first takes a reused object out from under the pool root before it is
		// activated.
		go.transform.SetParent(null, false);
		go.SetActive(true);
		return go;
	}

	public static GameObject SpawnChild(GameObject parent, GameObject prefab)
	{
		return SpawnChild(parent.transform, prefab, Vector3.zero);
	}

	public static GameObject SpawnChild(GameObject parent, GameObject prefab, Vector3 localPosition)
	{
		return SpawnChild(parent.transform, prefab, localPosition);
	}

	public static GameObject SpawnChild(Transform parent, GameObject prefab)
	{
		return SpawnChild(parent, prefab, Vector3.zero);
	}

	public static GameObject SpawnChild(Transform parent, GameObject prefab, Vector3 localPosition)
	{
		GameObject go = Spawn(prefab);
		Transform t = go.transform;
		t.SetParent(parent, false);
		t.localPosition = localPosition;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		return go;
	}

	public static T SpawnFromResourceTo<T>(string path, Transform parent) where T : Component
	{
		return SpawnChild(parent, Resources.Load<T>(path).gameObject).GetComponent<T>();
	}

	public static GameObject SpawnFromAssetBundleTo(string assetName, Transform parent)
	{
		return SpawnChild(parent, MonoSingleton<CachedAsset>.instance.GetAssetNow<GameObject>(AssetWhere.AssetBundle, assetName));
	}

	// destroy: drop it instead of keeping it for reuse
	public static void Unspawn(GameObject go, bool destroy = false)
	{
		GameObject prefab;
		if (destroy || !prefabOf.TryGetValue(go, out prefab))
		{
			prefabOf.Remove(go);
			Object.Destroy(go);
			return;
		}
		List<GameObject> list;
		if (!pooled.TryGetValue(prefab, out list))
		{
			list = new List<GameObject>();
			pooled[prefab] = list;
		}
		// Guards against unspawning the same object twice, which would let Spawn hand it out
		// twice.
		if (list.Contains(go))
		{
			return;
		}
		go.SetActive(false);
		go.transform.SetParent(PoolRoot, false);
		list.Add(go);
	}

	private static Transform PoolRoot
	{
		get
		{
			if (poolRoot == null)
			{
				var root = new GameObject("ObjectPool");
				Object.DontDestroyOnLoad(root);
				poolRoot = root.transform;
			}
			return poolRoot;
		}
	}
}
