// Stand-in for the Unity engine: the blank prefab a Resources load of a GameObject returns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class PrefabPlaceholder
	{
		// An inactive template named `name` carrying `script` (if any); its empty object fields, and its empty arrays and lists of objects, get blank children.
		// `blankOnDemand`: a part the game looks up and the blank lacks (a child by name, a component) is made blank then.
		// `made` gets the template before its parts are filled, so that a part referring to the prefab itself (a row's panel
		// whose list spawns that row) gets the one being built.
		internal static GameObject Build(string name, Type script, bool blankOnDemand, Action<GameObject> made)
		{
			GameObject go = new GameObject(name, true);
			go.m_Placeholder = blankOnDemand;
			go.UseRectTransform();
			Component own = script != null ? go.AddComponent(script) : null;
			made(go);
			if (own != null)
				Fill(own, 0, new List<Type> { script });
			else if (PrefabValues.Named(name).ValueKind == JsonValueKind.Object)
				Shape(go, PrefabValues.Named(name), null, 0, new List<Type>());
			return go;
		}

		// a component made on demand on a placeholder: filled as a prefab's script is
		internal static void FillMade(Component c)
		{
			if (!SerializedFields.IsEngineType(c.GetType()))
				Fill(c, 0, new List<Type> { c.GetType() });
		}

		// how many blank elements a prefab's array or list of objects gets
		const int ListCount = 3;

		static void Fill(Component owner, int depth, List<Type> path)
		{
			Fill(owner, PrefabValues.Of(owner.GetType()), depth, path);
		}

		// the values the real prefab gives (PrefabValues) first, then blanks for the rest; then the parts the values shape
		// (an array of shapes shapes the elements of an array or list of objects, one each)
		static void Fill(Component owner, Dictionary<string, JsonElement> given, int depth, List<Type> path)
		{
			JsonElement v;
			foreach (FieldInfo f in SerializedFields.Of(owner.GetType()))
			{
				object value = f.GetValue(owner);
				Type t = f.FieldType;
				Type e = ElementType(t);
				bool shapes = given.TryGetValue(f.Name, out v) && Shapes(v, e);
				if (IsPath(v) && CanBlank(t))
				{
					f.SetValue(owner, Blank(At(owner, v.GetString()), t, depth, path));
					continue;
				}
				if (v.ValueKind != JsonValueKind.Undefined && !shapes && !typeof(UnityEventBase).IsAssignableFrom(t))
				{
					f.SetValue(owner, PrefabValues.Read(v, t));
					continue;
				}
				if (e != null && value is IList items && items.Count == 0 && CanBlank(e))
				{
					int count = shapes && v.ValueKind == JsonValueKind.Array ? v.GetArrayLength() : ListCount;
					IList filled = t.IsArray ? Array.CreateInstance(e, count) : items;
					for (int i = 0; i < count; i++)
					{
						Object blank = Blank(owner, e, f.Name + i, depth, path);
						if (t.IsArray)
							filled[i] = blank;
						else
							filled.Add(blank);
					}
					f.SetValue(owner, filled);
					continue;
				}
				// a prefab's colour table (e.g. alternating row tints) has entries: blank colours
				if (t == typeof(Color[]) && (value == null || ((Color[])value).Length == 0))
				{
					f.SetValue(owner, new Color[ListCount]);
					continue;
				}
				if (ReferenceEquals(value, null) && CanBlank(t))
					f.SetValue(owner, Blank(owner, t, f.Name, depth, path));
			}
			foreach (FieldInfo f in SerializedFields.Of(owner.GetType()))
			{
				if (!given.TryGetValue(f.Name, out v))
					continue;
				if (v.ValueKind == JsonValueKind.Object)
					Shape(Cloner.TransformOf((Object)f.GetValue(owner)).gameObject, v, owner, depth, path);
				else if (Shapes(v, ElementType(f.FieldType)))
				{
					IList parts = (IList)f.GetValue(owner);
					for (int i = 0; i < parts.Count; i++)
						Shape(Cloner.TransformOf((Object)parts[i]).gameObject, v[i], owner, depth, path);
				}
			}
			ShapeOwnChildren(owner, given, depth, path);
		}

		// the element type of an array or list, else null
		static Type ElementType(Type t)
		{
			return t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
		}

		// a value shaping the part a field holds: an object, or for an array or list of objects (element type e) an array of them
		static bool Shapes(JsonElement v, Type e)
		{
			return v.ValueKind == JsonValueKind.Object || (v.ValueKind == JsonValueKind.Array && e != null && CanBlank(e) && v.GetArrayLength() > 0 && v[0].ValueKind == JsonValueKind.Object);
		}

		// a bundle's model is not filled, but gets the children its values name (e.g. the bones the game finds by path)
		internal static void ShapeOwnChildren(Component owner)
		{
			ShapeOwnChildren(owner, PrefabValues.Of(owner.GetType()), 0, new List<Type> { owner.GetType() });
		}

		// "/a/b": a child of the script's own object; "/": the object itself (e.g. a row's own button)
		static void ShapeOwnChildren(Component owner, Dictionary<string, JsonElement> given, int depth, List<Type> path)
		{
			foreach (KeyValuePair<string, JsonElement> p in given)
			{
				if (p.Key.StartsWith("/"))
					ShapeChildren(owner.transform, p.Key.Substring(1).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries), 0, p.Value, owner, depth, path);
			}
		}

		// a blank part of the script's prefab as the prefab has it: "active" its active state, "/a/b" a child under it (shaped in turn),
		// any other name a component it carries (added if missing) with its fields' values; an event's value names the
		// handler of the script that the event calls (e.g. a Toggle's "onValueChanged": "OnClickFaceToggle")
		static void Shape(GameObject part, JsonElement shape, Component script, int depth, List<Type> path)
		{
			foreach (JsonProperty p in shape.EnumerateObject())
			{
				if (p.Name == "active")
				{
					part.SetActive(p.Value.GetBoolean());
					continue;
				}
				if (p.Name.StartsWith("/"))
				{
					ShapeChildren(part.transform, p.Name.Substring(1).Split('/'), 0, p.Value, script, depth, path);
					continue;
				}
				Type type = PrefabValues.ComponentType(p.Name);
				Component c = part.FindComponent(type) ?? part.AddComponent(type);
				Listen(c, p.Value, script, depth, path);
				if (SerializedFields.IsEngineType(type))
					continue;
				Fill(c, PrefabValues.Add(new Dictionary<string, JsonElement>(), p.Value), depth + 1, path);
			}
		}

		// the listeners the values give a component's events (a field or property of that name): the script's handlers they name;
		// a property's "/a/b" the part at that path of the script's object (e.g. a Toggle's "group": "/tabs", one group for the tabs)
		static void Listen(Component c, JsonElement values, Component script, int depth, List<Type> path)
		{
			foreach (JsonProperty p in values.EnumerateObject())
			{
				FieldInfo f = c.GetType().GetField(p.Name);
				PropertyInfo e = f == null ? c.GetType().GetProperty(p.Name) : null;
				if ((f != null ? f.GetValue(c) : e != null ? e.GetValue(c) : null) is UnityEventBase listened)
					listened.AddPersistentListener(script, p.Value.GetString());
				else if (e != null && IsPath(p.Value))
					e.SetValue(c, Blank(At(script, p.Value.GetString()), e.PropertyType, depth, path));
			}
		}

		// a value "/a/b": a part at that path under a script's own object, not a prefab's Resources path
		static bool IsPath(JsonElement v)
		{
			return v.ValueKind == JsonValueKind.String && v.GetString().StartsWith("/");
		}

		// the part at a path "/a/b" under the script's own object, made if missing
		static GameObject At(Component script, string path)
		{
			Transform at = script.transform;
			foreach (string name in path.Substring(1).Split('/'))
				at = at.Find(name) ?? Child(at, name).transform;
			return at.gameObject;
		}

		// the children a path names from names[i] on (made if missing), each shaped; "a*3" names a0, a1 and a2 (a row of like parts)
		static void ShapeChildren(Transform parent, string[] names, int i, JsonElement shape, Component script, int depth, List<Type> path)
		{
			if (i == names.Length)
			{
				Shape(parent.gameObject, shape, script, depth, path);
				return;
			}
			string[] nameCount = names[i].Split('*');
			int count = nameCount.Length > 1 ? int.Parse(nameCount[1]) : 1;
			for (int n = 0; n < count; n++)
			{
				string name = nameCount.Length > 1 ? nameCount[0] + n : nameCount[0];
				ShapeChildren(parent.Find(name) ?? Child(parent, name).transform, names, i + 1, shape, script, depth, path);
			}
		}

		static bool CanBlank(Type t)
		{
			return t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition);
		}

		// a blank part of the owner: the GameObject, or the component of type t it carries (itself filled); it sits in a blank
		// holder of its own, as a prefab's parts sit in a frame or balloon (code shows and hides a part's parent)
		static Object Blank(Component owner, Type t, string name, int depth, List<Type> path)
		{
			return Blank(Child(Child(owner, name).transform, name), t, depth, path);
		}

		// the part, or the component of type t it carries (one it lacks added and filled)
		static Object Blank(GameObject part, Type t, int depth, List<Type> path)
		{
			if (t == typeof(GameObject))
				return part;
			Component c = part.FindComponent(t);
			if (c != null)
				return c;
			c = part.AddComponent(t);
			if (!SerializedFields.IsEngineType(t) && depth < 3 && !path.Contains(t))
			{
				path.Add(t);
				Fill(c, depth + 1, path);
				path.RemoveAt(path.Count - 1);
			}
			return c;
		}

		static GameObject Child(Component owner, string name)
		{
			return Child(owner.transform, name);
		}

		internal static GameObject Child(Transform parent, string name)
		{
			GameObject child = new GameObject(name, true);
			child.m_Placeholder = parent.m_GameObject.m_Placeholder;
			child.UseRectTransform();
			child.transform.SetParent(parent, false);
			child.m_IsAsset = false;
			return child;
		}
	}
}
