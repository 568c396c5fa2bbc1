// Stand-in for the Unity engine: UnityEngine.GameObject (components, active state, hierarchy through its Transform).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_WasActive;
		internal bool m_Destroying;
		internal bool m_IsAsset;
		// part of a blank prefab placeholder: a child the game looks up by name is made blank on demand
		internal bool m_Placeholder;
		internal bool m_DontDestroyOnLoad;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			m_IsAsset = asset;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			EngineLoop.Register(this);
			m_WasActive = activeInHierarchy;
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public int layer { get; set; }

		public bool isStatic { get; set; }

		public string tag
		{
			get { return m_Tag; }
			// Any string is accepted here, and null or empty becomes Untagged; Unity rejects a tag
			// that is not defined.
			set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool CompareTag(string tag)
		{
			// An undefined tag just gives false here; Unity logs an error for a tag that is not
			// defined in the tag manager.
			return m_Tag == tag;
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf || m_Destroying || m_Destroyed)
					return false;
				Transform p = m_Transform.m_Parent;
				return p == null ? !m_IsAsset : p.m_GameObject.activeInHierarchy;
			}
		}

		// Active as far as the object's own chain says, also inside a prefab asset (for component searches).
		internal bool ActiveForSearch
		{
			get
			{
				if (!m_ActiveSelf)
					return false;
				Transform p = m_Transform.m_Parent;
				return p == null || p.m_GameObject.ActiveForSearch;
			}
		}

		public void SetActive(bool value)
		{
			if (m_Destroyed || m_ActiveSelf == value)
				return;
			m_ActiveSelf = value;
			RefreshActive();
		}

		// Sends Awake/OnEnable/OnDisable down the hierarchy where active-in-hierarchy changed.
		internal void RefreshActive()
		{
			bool now = activeInHierarchy;
			if (now == m_WasActive)
				return;
			m_WasActive = now;
			foreach (Component c in m_Components.ToArray())
			{
				if (activeInHierarchy != now)
					return;
				if (c.m_Destroyed)
					continue;
				if (now)
					c.HierarchyActivated();
				else
					c.HierarchyDeactivated();
			}
			foreach (Transform child in m_Transform.m_Children.ToArray())
				child.m_GameObject.RefreshActive();
		}

		// Components

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			return AddComponent(componentType, false);
		}

		// blank: a placeholder's part made on demand, its own empty object fields made blank before it wakes
		internal Component AddComponent(Type componentType, bool blank)
		{
			// Asking for a Transform returns the existing one here; Unity refuses to add a second
			// Transform and returns null.
			if (componentType == typeof(Transform))
				return m_Transform;
			if (componentType == typeof(RectTransform))
				return UseRectTransform();
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (t != null && GetComponent(t) == null)
						AddComponent(t);
				}
			}
			// No DisallowMultipleComponent check is made here, unlike Unity, which refuses to add
			// a second component of such a type.
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			SerializedFields.ApplyDefaults(c);
			if (blank)
				PrefabPlaceholder.FillMade(c);
			if (m_WasActive)
				c.HierarchyActivated();
			return c;
		}

		// Swaps the plain Transform for a RectTransform, keeping place and children.
		internal RectTransform UseRectTransform()
		{
			RectTransform rt = m_Transform as RectTransform;
			if (rt != null)
				return rt;
			Transform old = m_Transform;
			rt = new RectTransform();
			rt.m_GameObject = this;
			rt.m_LocalPosition = old.m_LocalPosition;
			rt.m_LocalRotation = old.m_LocalRotation;
			rt.m_LocalScale = old.m_LocalScale;
			rt.m_Children.AddRange(old.m_Children);
			foreach (Transform child in rt.m_Children)
				child.m_Parent = rt;
			rt.m_Parent = old.m_Parent;
			if (old.m_Parent != null)
			{
				int i = old.m_Parent.m_Children.IndexOf(old);
				old.m_Parent.m_Children[i] = rt;
			}
			m_Components[m_Components.IndexOf(old)] = rt;
			m_Transform = rt;
			old.m_Destroyed = true;
			return rt;
		}

		public Component GetComponent(Type type)
		{
			// Unlike Unity, which returns null when nothing matches, a placeholder object here
			// adds the missing component.
			return FindComponent(type) ?? BlankOnDemand(type);
		}

		internal Component FindComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		// a placeholder's missing component, made blank when the game asks for it
		Component BlankOnDemand(Type type)
		{
			if (!m_Placeholder || type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type))
				return null;
			// only the outermost part made on demand is filled: parts its own blanks ask for as they wake stay bare
			s_BlankDepth++;
			try
			{
				return AddComponent(type, s_BlankDepth == 1);
			}
			finally
			{
				s_BlankDepth--;
			}
		}

		[ThreadStatic]
		static int s_BlankDepth;

		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type))
					return c;
			}
			return null;
		}

		public T GetComponent<T>()
		{
			Component c = GetComponent(typeof(T));
			return c == null ? default(T) : (T)(object)c;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && c is T)
					list.Add((T)(object)c);
			}
			return list.ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
					list.Add(c);
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			Component c = GetComponentInChildren(typeof(T), includeInactive);
			return c == null ? default(T) : (T)(object)c;
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !ActiveForSearch)
				return null;
			return FindInChildren(type, includeInactive) ?? BlankOnDemand(type);
		}

		Component FindInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !ActiveForSearch)
				return null;
			Component found = FindComponent(type);
			if (found != null)
				return found;
			foreach (Transform child in m_Transform.m_Children)
			{
				found = child.m_GameObject.FindInChildren(type, includeInactive);
				if (found != null)
					return found;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectInChildren(list, includeInactive);
			return list.ToArray();
		}

		void CollectInChildren<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !ActiveForSearch)
				return;
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && c is T)
					list.Add((T)(object)c);
			}
			foreach (Transform child in m_Transform.m_Children)
				child.m_GameObject.CollectInChildren(list, includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!t.m_GameObject.ActiveForSearch)
					continue;
				Component c = t.m_GameObject.FindComponent(typeof(T));
				if (c != null)
					return (T)(object)c;
			}
			// none up the hierarchy: a placeholder makes it blank on itself (never on a parent before the parents are searched)
			Component blank = BlankOnDemand(typeof(T));
			return blank == null ? default(T) : (T)(object)blank;
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (includeInactive || t.m_GameObject.ActiveForSearch)
					list.AddRange(t.m_GameObject.GetComponents<T>());
			}
			return list.ToArray();
		}

		// Lifetime

		internal override void DestroyNow()
		{
			if (m_Destroyed || m_Destroying)
				return;
			m_Destroying = true;
			RefreshActive();
			foreach (Transform child in m_Transform.m_Children.ToArray())
				child.m_GameObject.DestroyNow();
			for (int i = m_Components.Count - 1; i >= 0; i--)
			{
				if (i < m_Components.Count && !(m_Components[i] is Transform))
					m_Components[i].DestroyNow();
			}
			m_Transform.DetachFromParent();
			m_Transform.m_Destroyed = true;
			m_Destroyed = true;
			EngineLoop.Unregister(this);
		}
	}
}
