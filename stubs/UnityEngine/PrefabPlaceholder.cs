// Stand-in for the Unity engine: the blank prefab a Resources load of a GameObject returns (PLAN.md "Prefabs and art").
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class PrefabPlaceholder
	{
		// An inactive template named `name` carrying `script` (if any); its empty object fields get blank children.
		internal static GameObject Build(string name, Type script)
		{
			GameObject go = new GameObject(name, true);
			go.UseRectTransform();
			if (script != null)
				Fill(go.AddComponent(script), 0, new List<Type> { script });
			return go;
		}

		static void Fill(Component owner, int depth, List<Type> path)
		{
			foreach (FieldInfo f in SerializedFields.Of(owner.GetType()))
			{
				if (!ReferenceEquals(f.GetValue(owner), null))
					continue;
				Type t = f.FieldType;
				if (t == typeof(GameObject))
				{
					f.SetValue(owner, Child(owner, f.Name));
					continue;
				}
				if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract || t.IsGenericTypeDefinition)
					continue;
				GameObject child = Child(owner, f.Name);
				Component c = child.AddComponent(t);
				f.SetValue(owner, c);
				if (!SerializedFields.IsEngineType(t) && depth < 3 && !path.Contains(t))
				{
					path.Add(t);
					Fill(c, depth + 1, path);
					path.RemoveAt(path.Count - 1);
				}
			}
		}

		static GameObject Child(Component owner, string name)
		{
			GameObject child = new GameObject(name, true);
			child.UseRectTransform();
			child.transform.SetParent(owner.transform, false);
			child.m_IsAsset = false;
			return child;
		}
	}
}
