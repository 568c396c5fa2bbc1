// Stand-in for the Unity engine: UnityEngine.Object (names, lifetime, Instantiate, Unity's "destroyed equals null").
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public class Object
	{
		static int s_NextId = 1;
		int m_InstanceId;
		string m_Name = "";
		internal bool m_Destroyed;

		public Object()
		{
			m_InstanceId = s_NextId++;
		}

		// A memberwise copy with its own id.
		internal Object ShallowClone()
		{
			Object o = (Object)MemberwiseClone();
			o.m_InstanceId = s_NextId++;
			o.m_Destroyed = false;
			return o;
		}

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			return m_Name;
		}

		internal virtual void SetName(string value)
		{
			m_Name = value ?? "";
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return m_InstanceId;
		}

		public override int GetHashCode()
		{
			return m_InstanceId;
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null)
				return false;
			return this == o;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		internal bool IsAlive
		{
			get { return !m_Destroyed; }
		}

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.m_Destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a);
			bool bn = IsNull(b);
			if (an || bn)
				return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		// Lifetime

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
				return;
			EngineLoop.ScheduleDestroy(obj, t);
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void DestroyObject(Object obj, float t)
		{
			Destroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj))
				return;
			obj.DestroyNow();
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			// The flag is ignored, so assets are destroyed too, while Unity refuses to destroy an
			// asset unless the flag is true.
			DestroyImmediate(obj);
		}

		// Called when the object really goes away; GameObject and Component extend it.
		internal virtual void DestroyNow()
		{
			m_Destroyed = true;
		}

		// Keeps the object's root alive across scene loads.
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			Component c = target as Component;
			if (go == null && c != null)
				go = c.gameObject;
			if (go != null)
				go.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}

		// Instantiate

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, null, false);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Cloner.Clone(original, parent, false);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return Cloner.Clone(original, parent, instantiateInWorldSpace);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object o = Cloner.Clone(original, null, false);
			Transform t = Cloner.TransformOf(o);
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return o;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			Object o = Cloner.Clone(original, parent, false);
			Transform t = Cloner.TransformOf(o);
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return o;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original, null, false);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Cloner.Clone(original, parent, false);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Cloner.Clone(original, parent, worldPositionStays);
		}

		// Find

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsAssignableFrom(typeof(GameObject)))
					found.Add(go);
				foreach (Component c in go.m_Components)
				{
					if (!c.m_Destroyed && type.IsInstanceOfType(c))
						found.Add(c);
				}
			}
			return found.ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] all = FindObjectsOfType(typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++)
				result[i] = (T)all[i];
			return result;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}
	}
}
