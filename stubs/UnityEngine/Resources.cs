// Stand-in for the Unity engine: UnityEngine.Resources (text assets from EngineLoop.resourcesPath; prefabs and art as blank placeholders).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> s_ScriptTypes = new Dictionary<string, Type>();

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (systemTypeInstance == null)
				systemTypeInstance = typeof(Object);
			string key = systemTypeInstance.FullName + "|" + path;
			Object o;
			if (s_Loaded.TryGetValue(key, out o) && o != null)
				return o;
			o = Find(path, systemTypeInstance);
			if (o != null)
				s_Loaded[key] = o;
			return o;
		}

		/// <summary>
		/// Unity gives null for a path with no asset; here, when no text file is found, components,
		/// GameObjects and default-constructible objects come back as placeholders built on the
		/// spot, and a plain Object load gives one only when a MonoBehaviour named after the last
		/// path part exists.
		/// </summary>
		static Object Find(string path, Type type)
		{
			string last = path.Substring(path.LastIndexOf('/') + 1);
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				string file = FindFile(path);
				if (file != null)
					return ReadText(file);
			}
			if (type == typeof(TextAsset) || type == typeof(Object))
			{
				if (type == typeof(TextAsset))
					return null;
				Type script = ScriptType(last);
				return script == null ? null : Template(path, script, path.StartsWith("Prefab/"));
			}
			if (type == typeof(GameObject))
				return Template(path, ScriptType(last), true);
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject t = Template(path, ScriptType(last), path.StartsWith("Prefab/"));
				Component c = t.GetComponent(type);
				if (c == null && !type.IsAbstract)
				{
					c = t.AddComponent(type);
					PrefabPlaceholder.ShapeOwnChildren(c);
				}
				return c;
			}
			if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
			{
				Object blank = (Object)Activator.CreateInstance(type);
				blank.name = last;
				return blank;
			}
			return null;
		}

		static TextAsset ReadText(string file)
		{
			TextAsset t = new TextAsset(File.ReadAllBytes(file));
			t.name = Path.GetFileNameWithoutExtension(file);
			return t;
		}

		// The file for a resource path: the exact name, or the name with any extension.
		static string FindFile(string path)
		{
			string full = Path.Combine(EngineLoop.resourcesPath, path);
			if (File.Exists(full))
				return full;
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir))
				return null;
			string[] files = Directory.GetFiles(dir, Path.GetFileName(full) + ".*");
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string f in files)
			{
				if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full) && !f.EndsWith(".meta"))
					return f;
			}
			return null;
		}

		// lookedInto: a prefab that stands for a structure the game looks into (the UI's, under Prefab/, and any loaded as a
		// GameObject, e.g. a bundle's background or button); a bundle's model, loaded as its script, does not
		static GameObject Template(string path, Type script, bool lookedInto)
		{
			string key = "prefab|" + path;
			Object o;
			if (s_Loaded.TryGetValue(key, out o) && o != null)
				return (GameObject)o;
			return PrefabPlaceholder.Build(path.Substring(path.LastIndexOf('/') + 1), script, lookedInto, made => s_Loaded[key] = made);
		}

		// The MonoBehaviour type of that name, in any loaded assembly and namespace.
		internal static Type ScriptType(string name)
		{
			Type found;
			if (s_ScriptTypes.TryGetValue(name, out found))
				return found;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type t in types)
				{
					if (t != null && t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition)
					{
						found = t;
						break;
					}
				}
				if (found != null)
					break;
			}
			s_ScriptTypes[name] = found;
			return found;
		}

		public static Object[] LoadAll(string path)
		{
			return LoadAll(path, typeof(Object));
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			Object[] all = LoadAll(path, typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++)
				result[i] = (T)all[i];
			return result;
		}

		// All text assets in the folder (and its subfolders).
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> result = new List<Object>();
			// Any type that cannot hold a TextAsset gives an empty array, where Unity would return
			// the matching assets.
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
				return result.ToArray();
			string dir = Path.Combine(EngineLoop.resourcesPath, path);
			if (Directory.Exists(dir))
			{
				string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string f in files)
				{
					if (!f.EndsWith(".meta"))
						result.Add(ReadText(f));
				}
			}
			else
			{
				string file = FindFile(path);
				if (file != null)
					result.Add(ReadText(file));
			}
			return result.ToArray();
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return LoadAsync(path, typeof(Object));
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return LoadAsync(path, typeof(T));
		}

		/// <summary>
		/// Loads at once and finishes the request before returning, where Unity loads over later
		/// frames.
		/// </summary>
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest r = new ResourceRequest();
			r.m_Asset = Load(path, type);
			r.Finish();
			return r;
		}

		/// <summary>
		/// Frees nothing; s_Loaded keeps every loaded object until ClearCache.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.Finish();
			return op;
		}

		internal static void ClearCache()
		{
			s_Loaded.Clear();
			s_ScriptTypes.Clear();
		}
	}
}
