// Stand-in for the Unity engine: what Object.Instantiate does (copies a GameObject tree, its components and their serialized fields).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Transform TransformOf(Object o)
		{
			GameObject go = o as GameObject;
			if (go != null)
				return go.transform;
			Component c = o as Component;
			return c != null ? c.transform : null;
		}

		internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject;
			if (src == null && original is Component)
				src = ((Component)original).gameObject;
			if (src == null)
			{
				Object copy = original.ShallowClone();
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = BuildTree(src, map, pairs);
			root.name = src.name + "(Clone)";
			foreach (KeyValuePair<Component, Component> p in pairs)
				CopyFields(p.Key, p.Value, map);

			Transform st = src.transform;
			Transform rt = root.transform;
			bool active = root.m_ActiveSelf;
			root.m_ActiveSelf = false;
			if (parent == null)
			{
				rt.m_LocalPosition = st.position;
				rt.m_LocalRotation = st.rotation;
			}
			else
			{
				rt.SetParent(parent, false);
				if (worldPositionStays)
				{
					rt.position = st.position;
					rt.rotation = st.rotation;
				}
			}
			root.m_IsAsset = false;
			root.m_ActiveSelf = active;
			root.RefreshActive();
			return original is GameObject ? root : map[original];
		}

		static GameObject BuildTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject dst = new GameObject(src.name, true);
			dst.m_ActiveSelf = src.m_ActiveSelf;
			dst.m_Placeholder = src.m_Placeholder;
			dst.layer = src.layer;
			dst.tag = src.tag;
			dst.hideFlags = src.hideFlags;
			RectTransform srcRect = src.transform as RectTransform;
			if (srcRect != null)
				dst.UseRectTransform().CopyRect(srcRect);
			Transform t = dst.transform;
			t.m_LocalPosition = src.transform.m_LocalPosition;
			t.m_LocalRotation = src.transform.m_LocalRotation;
			t.m_LocalScale = src.transform.m_LocalScale;
			map[src] = dst;
			map[src.transform] = t;
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed)
					continue;
				Component d = (Component)Activator.CreateInstance(c.GetType(), true);
				d.m_GameObject = dst;
				d.hideFlags = c.hideFlags;
				Behaviour b = c as Behaviour;
				if (b != null)
					((Behaviour)d).m_Enabled = b.m_Enabled;
				dst.m_Components.Add(d);
				map[c] = d;
				pairs.Add(new KeyValuePair<Component, Component>(c, d));
			}
			foreach (Transform child in src.transform.m_Children)
			{
				GameObject cd = BuildTree(child.m_GameObject, map, pairs);
				cd.transform.m_Parent = t;
				t.m_Children.Add(cd.transform);
				cd.m_IsAsset = false;
			}
			return dst;
		}

		// Game scripts: their serialized fields. Engine components: their plain value, text and object fields.
		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializedFields.Of(src.GetType()))
				f.SetValue(dst, SerializedFields.Copy(f.GetValue(src), map, 0));
			for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				if (!SerializedFields.IsEngineType(t))
					continue;
				foreach (FieldInfo f in t.GetFields(Flags))
				{
					if (f.IsInitOnly || f.IsLiteral)
						continue;
					Type ft = f.FieldType;
					// Engine component fields are copied only when they are value types, strings,
					// Objects, arrays of value types or Objects, or UnityEvents. Readonly, const
					// and other fields keep the new instance's values. Unity copies an engine
					// component's whole serialized state.
					bool plain = ft.IsValueType || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft)
						|| (ft.IsArray && (ft.GetElementType().IsValueType || typeof(Object).IsAssignableFrom(ft.GetElementType())))
						|| typeof(UnityEventBase).IsAssignableFrom(ft);
					if (plain)
						f.SetValue(dst, SerializedFields.Copy(f.GetValue(src), map, 0));
				}
			}
		}
	}
}
