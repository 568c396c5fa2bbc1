/*
 * Serves asset bundles described by a JSON manifest fetched from sourceURL. SetManifest indexes
 * each asset's lower-case name and stem to its bundle. RequestDownload writes a bundle to the disk
 * cache after a CRC check and records its CRC in index.json. RequestLoad reads a cached bundle
 * into loadedBundles, and LoadedAssetBundle creates each asset's object on first request. The
 * public Async methods create operations that AddOperation updates once at once and then once a
 * frame until Update returns false. All state is static and shared by every operation, so
 * SetSourceAssetBundleURL and Initialize must come first, or every lookup finds nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using UnityEngine;

// Asset bundles: the manifest and the bundles come from the source URL, are kept on disk under
// Application.temporaryCachePath (checked by CRC), and are read into memory when their assets are asked for.
public static class ABManager
{
	public enum LoadingStage
	{
		Download,
		Load,
	}

	// the preload options, by the name AvatarTestPanel uses
	public static class ABPreloadOption
	{
		public const global::ABPreloadOption Normal = global::ABPreloadOption.Normal;
	}

	// Work the manager advances once a frame until it is done.
	public abstract class ABOperation : Yieldable
	{
		// advances the operation; true while it needs more updates
		public abstract bool Update();
	}

	// Brings a bundle and the bundles it depends on into memory.
	public class ABLoadAssetBundleOperation : ABOperation
	{
		/// <summary>
		/// The requested bundle follows its known dependencies; names missing from the manifest are
		/// dropped, so an unknown bundle gives an empty list that finishes at once.
		/// </summary>
		private readonly List<string> assetBundleNames;
		private bool done;

		internal ABLoadAssetBundleOperation(string assetBundleName)
		{
			assetBundleNames = WithDependencies(new List<string> { assetBundleName });
			// Each bundle's count rises at construction and falls only when Update finishes, so
			// UnloadUnreferencedAssetBundles keeps these bundles while the load is pending.
			ForgetFailures(assetBundleNames);
			foreach (string name in assetBundleNames)
			{
				references[name] = GetReferenceCount(name) + 1;
			}
		}

		public override bool isDone
		{
			get { return done; }
		}

		public override bool Update()
		{
			if (done)
			{
				return false;
			}
			bool ready = true;
			foreach (string name in assetBundleNames)
			{
				// &= rather than && so every bundle is requested on each call, not only those up
				// to the first unfinished one.
				ready &= RequestLoad(name, false);
			}
			if (!ready)
			{
				return true;
			}
			foreach (string name in assetBundleNames)
			{
				references[name] = GetReferenceCount(name) - 1;
			}
			// Done even when some bundles failed, since RequestLoad reports failures as finished;
			// a missing bundle shows up only as a null asset later.
			done = true;
			return false;
		}
	}

	// Loads one asset out of its bundle, once the bundle is in memory.
	public class ABLoadAssetOperation : ABOperation
	{
		private readonly string assetBundleName;
		private readonly string assetName;
		private readonly Type type;
		private readonly ABLoadAssetBundleOperation bundleOperation;
		private UnityEngine.Object loaded;
		private bool done;

		internal ABLoadAssetOperation(string assetBundleName, string assetName, Type type)
		{
			this.assetBundleName = assetBundleName;
			this.assetName = assetName;
			this.type = type;
			bundleOperation = new ABLoadAssetBundleOperation(assetBundleName);
		}

		public UnityEngine.Object asset
		{
			get { return loaded; }
		}

		public override bool isDone
		{
			get { return done; }
		}

		public override bool Update()
		{
			if (done)
			{
				return false;
			}
			// The bundle operation is not in the manager's list; this operation drives it from its
			// own Update.
			if (bundleOperation.Update())
			{
				return true;
			}
			LoadedAssetBundle bundle;
			// A null bundle name (asset in no bundle) or a bundle that never loaded leaves asset
			// null, yet the operation still finishes.
			if (assetBundleName != null && loadedBundles.TryGetValue(assetBundleName, out bundle))
			{
				loaded = bundle.LoadAsset(assetName, type);
			}
			done = true;
			return false;
		}
	}

	// the default bundles' download, by the name AvatarTestPanel uses
	public class ABLoadDefaultAssetBundlesOperation : global::ABLoadDefaultAssetBundlesOperation
	{
	}

	// Operations waited on together.
	public class ABOperationPool<T> where T : ABOperation
	{
		private readonly List<T> operations = new List<T>();

		public int Count
		{
			get { return operations.Count; }
		}

		public T this[int index]
		{
			get { return operations[index]; }
		}

		// asks every operation, so each one gets on
		public bool isDone
		{
			get
			{
				bool done = true;
				foreach (T operation in operations)
				{
					done &= operation.isDone;
				}
				// An empty pool reports done.
				return done;
			}
		}

		public void Add(T operation)
		{
			operations.Add(operation);
		}
	}

	// Operations waited on together, each under a key.
	public class ABOperationPool<TKey, T> where T : ABOperation
	{
		private readonly Dictionary<TKey, T> operations = new Dictionary<TKey, T>();

		public T this[TKey key]
		{
			get { return operations[key]; }
		}

		public bool isDone
		{
			get
			{
				bool done = true;
				foreach (T operation in operations.Values)
				{
					done &= operation.isDone;
				}
				// An empty pool reports done.
				return done;
			}
		}

		public void Add(TKey key, T operation)
		{
			// Dictionary.Add throws on a duplicate key, so callers check ContainsKey first.
			operations.Add(key, operation);
		}

		public bool ContainsKey(TKey key)
		{
			return operations.ContainsKey(key);
		}

		public bool TryGetValue(TKey key, out T operation)
		{
			return operations.TryGetValue(key, out operation);
		}

		public Dictionary<TKey, T> GetDic()
		{
			// Returns the pool's own dictionary, not a copy, so changes to it change the pool.
			return operations;
		}
	}

	// manifest.json: every bundle with its CRC, size, dependencies and assets, and the bundles downloaded at start
	private class Manifest
	{
		public List<string> defaultBundles = new List<string>();
		public Dictionary<string, BundleInfo> bundles = new Dictionary<string, BundleInfo>();
	}

	private class BundleInfo
	{
		/// <summary>
		/// Only the low 32 bits are compared, in IsCached and after download.
		/// </summary>
		public long crc;
		public long size;
		public List<string> dependencies = new List<string>();
		public List<string> assets = new List<string>();
	}

	// a bundle file: its assets by name
	private class BundleFile
	{
		public Dictionary<string, AssetEntry> assets = new Dictionary<string, AssetEntry>();
	}

	// one asset: its Unity type (default TextAsset when it has text, else GameObject), a text asset's text,
	// a texture's size, the clips an animation model carries (their length in seconds and root motion forward in m/s), the other components a prefab carries
	private class AssetEntry
	{
		public string type;
		public string text;
		/// <summary>
		/// Texture size used when the manifest gives none.
		/// </summary>
		public int width = 4;
		public int height = 4;
		public List<string> clips;
		public float length;
		public float speed;
		public List<string> components;
		public Dictionary<string, string> fields;	// a prefab's serialized values on its main component (e.g. an avatar's gender)
	}

	private class LoadedAssetBundle
	{
		public bool resident;
		/// <summary>
		/// Maps each lower-case full name, and each lower-case stem, to the asset's name as
		/// written; for example "Hair/Bob.png" gives the keys "hair/bob.png" and "hair/bob". A stem
		/// keeps the first asset that claimed it.
		/// </summary>
		private readonly Dictionary<string, string> names = new Dictionary<string, string>();
		private readonly Dictionary<string, AssetEntry> entries = new Dictionary<string, AssetEntry>();
		/// <summary>
		/// Created objects are kept by their name as written, so each asset is created once for as
		/// long as this bundle stays in memory.
		/// </summary>
		private readonly Dictionary<string, UnityEngine.Object> objects = new Dictionary<string, UnityEngine.Object>();

		public LoadedAssetBundle(BundleFile file)
		{
			foreach (KeyValuePair<string, AssetEntry> pair in file.assets)
			{
				string key = pair.Key.ToLowerInvariant();
				// A null entry becomes an empty one, which Create treats as a GameObject.
				entries[key] = pair.Value ?? new AssetEntry();
				names[key] = pair.Key;
				if (!names.ContainsKey(Stem(key)))
				{
					names[Stem(key)] = pair.Key;
				}
			}
		}

		// the asset by its full name or its name without extension, as `type` (a GameObject's component for a component type)
		public UnityEngine.Object LoadAsset(string assetName, Type type)
		{
			string name;
			if (assetName == null || !names.TryGetValue(assetName.ToLowerInvariant(), out name))
			{
				return null;
			}
			UnityEngine.Object obj;
			if (!objects.TryGetValue(name, out obj))
			{
				obj = Create(name, entries[name.ToLowerInvariant()]);
				objects[name] = obj;
			}
			// With no type requested, whatever was created is returned, including null.
			if (obj == null || type == null || type.IsInstanceOfType(obj))
			{
				return obj;
			}
			GameObject go = obj as GameObject;
			// A concrete component type is taken from the created GameObject and added when it is
			// missing. Any other mismatch gives null.
			if (go != null && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
			{
				Component component = go.GetComponent(type);
				if (component == null)
				{
					component = go.AddComponent(type);
				}
				return component;
			}
			return null;
		}

		// the engine holds no real art: a text asset gets its text, the rest are blank placeholders
		private static UnityEngine.Object Create(string assetName, AssetEntry entry)
		{
			string stem = Path.GetFileNameWithoutExtension(assetName);
			// The type comes from the entry's name when it has one; an unresolvable name leaves
			// type null, so nothing is created and null is returned.
			Type type = entry.type != null ? FindType(entry.type) : (entry.text != null ? typeof(TextAsset) : typeof(GameObject));
			UnityEngine.Object obj = null;
			if (type == typeof(TextAsset))
			{
				obj = new TextAsset(entry.text);
			}
			else if (type == typeof(Texture2D))
			{
				obj = new Texture2D(entry.width, entry.height);
			}
			else if (type == typeof(GameObject))
			{
				// Loaded from Resources by the bare stem, without folder or extension:
				// "Avatars/Hair01.fbx" looks up "Hair01". Null when Resources has no such prefab.
				obj = Resources.Load<GameObject>(stem);
			}
			else if (type != null && typeof(Component).IsAssignableFrom(type))
			{
				Component component = Resources.Load(stem, type) as Component;
				// A component type keeps the prefab's GameObject, so LoadAsset can later hand out
				// the component itself.
				obj = component == null ? null : component.gameObject;
			}
			else if (type != null && typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
			{
				obj = (UnityEngine.Object)Activator.CreateInstance(type);
			}
			if (obj == null)
			{
				return null;
			}
			obj.name = stem;
			// Fields are set only when the entry named a component type. Each string goes through
			// JsonMapper to reach the field's type, and each key must be a public field of that
			// type.
			if (entry.fields != null && obj is GameObject && type != typeof(GameObject))
			{
				Component main = (obj as GameObject).GetComponent(type);
				foreach (KeyValuePair<string, string> field in entry.fields)
				{
					System.Reflection.FieldInfo info = type.GetField(field.Key);
					info.SetValue(main, JsonMapper.Deserialize(JsonMapper.Serialize(field.Value), info.FieldType));
				}
			}
			GameObject go = obj as GameObject;
			if (go != null && entry.components != null)
			{
				foreach (string component in entry.components)
				{
					Type componentType = FindType(component);
					if (componentType != null && go.GetComponent(componentType) == null)
					{
						go.AddComponent(componentType);
					}
				}
			}
			if (go != null && entry.clips != null)
			{
				AnimationClipHolder holder = go.GetComponent<AnimationClipHolder>();
				if (holder == null)
				{
					holder = go.AddComponent<AnimationClipHolder>();
				}
				// Clips are added only to a holder that has none. Every clip shares the entry's
				// length, and its speed becomes forward (z) motion.
				if (holder.animationClips.Count == 0)
				{
					foreach (string clip in entry.clips)
					{
						holder.animationClips.Add(new AnimationClip { name = clip, length = entry.length, averageSpeed = new Vector3(0f, 0f, entry.speed) });
					}
				}
			}
			return obj;
		}

		private static Type FindType(string name)
		{
			// Tries the name with a "UnityEngine." prefix in the engine's assembly, then the name
			// as given in this code's assembly.
			return typeof(UnityEngine.Object).Assembly.GetType("UnityEngine." + name) ?? typeof(ABManager).Assembly.GetType(name);
		}
	}

	private const string MANIFEST_FILE = "manifest.json";
	/// <summary>
	/// At most four downloads run together; further RequestDownload calls return false and are
	/// retried on the next update.
	/// </summary>
	private const int MAX_DOWNLOADS = 4;

	internal static readonly HttpClient http = new HttpClient();

	public static global::ABPreloadOption PreloadOption = global::ABPreloadOption.Normal;

	private static string sourceURL = "";
	private static Manifest manifest = new Manifest();
	private static Dictionary<string, string> assetToBundle = new Dictionary<string, string>();
	/// <summary>
	/// Null until first read through CachedCrcs, which loads index.json once.
	/// </summary>
	private static Dictionary<string, long> cachedCrcs;
	private static readonly Dictionary<string, LoadedAssetBundle> loadedBundles = new Dictionary<string, LoadedAssetBundle>();
	/// <summary>
	/// How many unfinished ABLoadAssetBundleOperations hold each bundle.
	/// </summary>
	private static readonly Dictionary<string, int> references = new Dictionary<string, int>();
	private static readonly HashSet<string> downloading = new HashSet<string>();
	private static readonly HashSet<string> reading = new HashSet<string>();
	/// <summary>
	/// Bundles counted as finished so waiters move on; ForgetFailures clears them when a new
	/// operation names them again.
	/// </summary>
	private static readonly HashSet<string> failedBundles = new HashSet<string>();
	private static readonly List<ABOperation> inProgressOperations = new List<ABOperation>();
	private static WWWHelper updater;

	public static bool IsAssetDownloading
	{
		get { return downloading.Count > 0; }
	}

	internal static List<string> DefaultAssetBundleNames
	{
		get { return manifest.defaultBundles; }
	}

	private static string CacheFolder
	{
		get { return Path.Combine(Application.temporaryCachePath, "AssetBundles"); }
	}

	public static void SetSourceAssetBundleURL(string url)
	{
		// Adds the trailing slash that names are appended to: "cdn/ab" becomes "cdn/ab/".
		sourceURL = url.EndsWith("/") ? url : url + "/";
	}

	public static ABLoadManifestOperation Initialize()
	{
		ABLoadManifestOperation operation = new ABLoadManifestOperation(sourceURL + MANIFEST_FILE);
		AddOperation(operation);
		return operation;
	}

	internal static void SetManifest(string json)
	{
		manifest = JsonMapper.Deserialize<Manifest>(json);
		// Rebuilt from scratch, so assets of a replaced manifest are forgotten; bundles already in
		// loadedBundles stay.
		assetToBundle = new Dictionary<string, string>();
		foreach (KeyValuePair<string, BundleInfo> pair in manifest.bundles)
		{
			foreach (string asset in pair.Value.assets)
			{
				string key = asset.ToLowerInvariant();
				assetToBundle[key] = pair.Key;
				if (!assetToBundle.ContainsKey(Stem(key)))
				{
					assetToBundle[Stem(key)] = pair.Key;
				}
			}
		}
	}

	public static ABLoadDefaultAssetBundlesOperation DownloadDefaultAssetBundles()
	{
		ABLoadDefaultAssetBundlesOperation operation = new ABLoadDefaultAssetBundlesOperation();
		AddOperation(operation);
		return operation;
	}

	public static ABLoadAssetBundlesBatchOperation DownloadAssetBundlesBatch(List<string> assetBundleNames, bool isBlocked)
	{
		ABLoadAssetBundlesBatchOperation operation = new ABLoadAssetBundlesBatchOperation(assetBundleNames, isBlocked);
		AddOperation(operation);
		return operation;
	}

	public static ABLoadAssetBundleOperation LoadAssetBundleAsync(string assetBundleName)
	{
		ABLoadAssetBundleOperation operation = new ABLoadAssetBundleOperation(assetBundleName);
		AddOperation(operation);
		return operation;
	}

	public static ABLoadAssetOperation LoadAssetAsync(string assetName, Type type)
	{
		// An asset in no bundle gives a null bundle name; the operation then finishes with a null
		// asset.
		return LoadAssetAsync(FindAssetBundleName(assetName), assetName, type);
	}

	public static ABLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
	{
		ABLoadAssetOperation operation = new ABLoadAssetOperation(assetBundleName, assetName, type);
		AddOperation(operation);
		return operation;
	}

	public static T LoadAsset<T>(string assetName) where T : UnityEngine.Object
	{
		return LoadAsset(assetName, typeof(T)) as T;
	}

	public static UnityEngine.Object LoadAsset(string assetName)
	{
		return LoadAsset(assetName, (Type)null);
	}

	public static UnityEngine.Object LoadAsset(string assetName, Type type)
	{
		return LoadAsset(FindAssetBundleName(assetName), assetName, type);
	}

	// at once: from memory, else from the disk cache; null when the bundle is not downloaded
	public static UnityEngine.Object LoadAsset(string assetBundleName, string assetName, Type type = null)
	{
		if (assetBundleName == null)
		{
			return null;
		}
		// Reads cached bundles, dependencies first, on the calling thread without downloading. A
		// read error is logged and that bundle skipped. Reference counts and resident flags are
		// left untouched.
		foreach (string name in WithDependencies(new List<string> { assetBundleName }))
		{
			if (!loadedBundles.ContainsKey(name) && IsCached(name))
			{
				try
				{
					loadedBundles[name] = ReadBundle(name);
				}
				catch (Exception e)
				{
					Debug.LogError("asset bundle " + name + ": " + e.Message);
				}
			}
		}
		LoadedAssetBundle bundle;
		return loadedBundles.TryGetValue(assetBundleName, out bundle) ? bundle.LoadAsset(assetName, type) : null;
	}

	// whether the asset can be had from the asset bundles now (its bundle in memory or on disk)
	public static bool IsAssetResiding(string assetName)
	{
		string bundle = FindAssetBundleName(assetName);
		return bundle != null && (loadedBundles.ContainsKey(bundle) || IsCached(bundle));
	}

	// "" when no bundle holds the model
	public static string FindAssetBundleNameForAvatarFbx(string assetName)
	{
		// "Body01" is looked up as "body01.fbx" and then by its stem "body01".
		return FindAssetBundleName(assetName + ".fbx") ?? string.Empty;
	}

	// null when no bundle holds the texture; a name "base%variant" is looked up by its base too
	public static string FindAssetBundleNameForAvatarTexture(string assetName)
	{
		string bundle = FindAssetBundleName(assetName);
		if (bundle == null && assetName != null && assetName.IndexOf('%') >= 0)
		{
			// "Shirt%red" falls back to "Shirt".
			bundle = FindAssetBundleName(assetName.Substring(0, assetName.IndexOf('%')));
		}
		return bundle;
	}

	private static string FindAssetBundleName(string assetName)
	{
		if (assetName == null)
		{
			return null;
		}
		string key = assetName.ToLowerInvariant();
		string bundle;
		// Full name first, then stem: "UI/Icon.png" tries "ui/icon.png" and then "ui/icon".
		if (assetToBundle.TryGetValue(key, out bundle) || assetToBundle.TryGetValue(Stem(key), out bundle))
		{
			return bundle;
		}
		return null;
	}

	private static string Stem(string name)
	{
		int slash = name.LastIndexOf('/');
		int dot = name.LastIndexOf('.');
		// A dot counts only if it follows at least one character after the last slash: "a/b.png"
		// gives "a/b", while ".hidden" and "a.b/c" stay unchanged.
		return dot > slash + 1 ? name.Substring(0, dot) : name;
	}

	// the known bundles among the names, each after the bundles it depends on
	internal static List<string> WithDependencies(List<string> assetBundleNames)
	{
		List<string> result = new List<string>();
		foreach (string name in assetBundleNames)
		{
			AddWithDependencies(name, result);
		}
		return result;
	}

	private static void AddWithDependencies(string name, List<string> result)
	{
		BundleInfo info;
		// The Contains check stops cycles and duplicates; names missing from the manifest are left
		// out along with their dependencies.
		if (name == null || result.Contains(name) || !manifest.bundles.TryGetValue(name, out info))
		{
			return;
		}
		result.Add(name);
		foreach (string dependency in info.dependencies)
		{
			AddWithDependencies(dependency, result);
		}
		result.Remove(name);
		// The name goes in before its dependencies so a cycle back to it stops, then moves to the
		// end behind them. For A→B→C the list grows to [A,B,C], then becomes [A,C,B], then
		// [C,B,A].
		result.Add(name);
	}

	// a new request tries again the bundles that failed before
	internal static void ForgetFailures(List<string> assetBundleNames)
	{
		failedBundles.ExceptWith(assetBundleNames);
	}

	private static int GetReferenceCount(string assetBundleName)
	{
		int count;
		return references.TryGetValue(assetBundleName, out count) ? count : 0;
	}

	// drops the bundles in memory that are neither preloaded nor in use by an operation
	internal static void UnloadUnreferencedAssetBundles()
	{
		foreach (string name in new List<string>(loadedBundles.Keys))
		{
			// Resident bundles, loaded by batch Load stages, are never dropped here.
			if (!loadedBundles[name].resident && GetReferenceCount(name) <= 0)
			{
				loadedBundles.Remove(name);
			}
		}
	}

	private static void AddOperation(ABOperation operation)
	{
		// An operation finished by its first Update never joins the list.
		if (!operation.Update())
		{
			return;
		}
		inProgressOperations.Add(operation);
		// Only one updating coroutine runs; it clears updater when the list empties, so the next
		// AddOperation starts a new one.
		if (updater == null)
		{
			updater = MonoSingleton<WWWHelper>.instance;
			updater.StartCoroutine(UpdateOperations());
		}
	}

	private static IEnumerator UpdateOperations()
	{
		while (inProgressOperations.Count > 0)
		{
			yield return null;
			// Walks backwards so RemoveAt does not skip the following operation.
			for (int i = inProgressOperations.Count - 1; i >= 0; i--)
			{
				if (!inProgressOperations[i].Update())
				{
					inProgressOperations.RemoveAt(i);
				}
			}
		}
		updater = null;
	}

	// whether the disk holds the bundle the manifest names (same CRC)
	internal static bool IsCached(string assetBundleName)
	{
		BundleInfo info;
		long crc;
		// Requires a manifest entry, an index entry with the same low 32 bits of CRC, and the file
		// itself.
		return manifest.bundles.TryGetValue(assetBundleName, out info) && CachedCrcs.TryGetValue(assetBundleName, out crc)
			&& (uint)crc == (uint)info.crc && File.Exists(BundlePath(assetBundleName));
	}

	private static Dictionary<string, long> CachedCrcs
	{
		get
		{
			if (cachedCrcs == null)
			{
				string path = Path.Combine(CacheFolder, "index.json");
				// index.json maps each bundle name to the CRC of the file written for it.
				cachedCrcs = File.Exists(path) ? JsonMapper.Deserialize<Dictionary<string, long>>(File.ReadAllText(path)) : new Dictionary<string, long>();
			}
			return cachedCrcs;
		}
	}

	private static void SaveCachedCrcs()
	{
		Directory.CreateDirectory(CacheFolder);
		File.WriteAllText(Path.Combine(CacheFolder, "index.json"), JsonMapper.Serialize(CachedCrcs));
	}

	private static string BundlePath(string assetBundleName)
	{
		return Path.Combine(CacheFolder, "bundles", assetBundleName);
	}

	// moves the bundle toward the disk cache; true once it is there or cannot be had
	internal static bool RequestDownload(string assetBundleName)
	{
		BundleInfo info;
		// Cached, failed and unknown bundles all report finished, so nothing waits on them.
		if (IsCached(assetBundleName) || failedBundles.Contains(assetBundleName) || !manifest.bundles.TryGetValue(assetBundleName, out info))
		{
			return true;
		}
		if (downloading.Contains(assetBundleName) || downloading.Count >= MAX_DOWNLOADS)
		{
			return false;
		}
		downloading.Add(assetBundleName);
		string url = sourceURL + assetBundleName;
		string path = BundlePath(assetBundleName);
		long crc = info.crc;
		// On the worker: download, check the CRC, write to a ".part" file, then move it over the
		// bundle path, so a half-written file never sits under the bundle's name.
		ThreadedAction.StartCoroutine(() =>
		{
			byte[] data = http.GetByteArrayAsync(url).GetAwaiter().GetResult();
			if ((uint)CRC32.Calc(data) != (uint)crc)
			{
				throw new InvalidDataException("CRC mismatch");
			}
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path + ".part", data);
			File.Move(path + ".part", path, true);
		}, error =>
		{
			// Failure marks the bundle failed. Success records its CRC and saves the index, and
			// only then does IsCached turn true.
			downloading.Remove(assetBundleName);
			if (error != null)
			{
				Debug.LogError("asset bundle " + assetBundleName + " download failed: " + error.Message);
				failedBundles.Add(assetBundleName);
				return;
			}
			CachedCrcs[assetBundleName] = crc;
			SaveCachedCrcs();
		});
		return false;
	}

	// moves the bundle toward memory (downloading it first if needed); true once it is there or cannot be had
	internal static bool RequestLoad(string assetBundleName, bool resident)
	{
		LoadedAssetBundle loaded;
		if (loadedBundles.TryGetValue(assetBundleName, out loaded))
		{
			// resident is only ever set here, never cleared, so one Load-stage request keeps the
			// bundle through later unloads.
			loaded.resident |= resident;
			return true;
		}
		if (failedBundles.Contains(assetBundleName) || !manifest.bundles.ContainsKey(assetBundleName))
		{
			return true;
		}
		if (!IsCached(assetBundleName))
		{
			// Returns false even as the download starts; a later call sees the cache, or the
			// failure.
			RequestDownload(assetBundleName);
			return false;
		}
		if (reading.Contains(assetBundleName))
		{
			return false;
		}
		reading.Add(assetBundleName);
		LoadedAssetBundle bundle = null;
		ThreadedAction.StartCoroutine(() =>
		{
			bundle = ReadBundle(assetBundleName);
		}, error =>
		{
			reading.Remove(assetBundleName);
			if (error != null)
			{
				// a broken file is downloaded again next time
				Debug.LogError("asset bundle " + assetBundleName + " unreadable: " + error.Message);
				CachedCrcs.Remove(assetBundleName);
				SaveCachedCrcs();
				failedBundles.Add(assetBundleName);
				return;
			}
			// LoadAsset may have read the bundle synchronously in the meantime; that copy is kept.
			if (!loadedBundles.ContainsKey(assetBundleName))
			{
				loadedBundles[assetBundleName] = bundle;
			}
		});
		return false;
	}

	private static LoadedAssetBundle ReadBundle(string assetBundleName)
	{
		// A cached bundle file holds the JSON form of BundleFile.
		return new LoadedAssetBundle(JsonMapper.Deserialize<BundleFile>(File.ReadAllText(BundlePath(assetBundleName))));
	}
}
