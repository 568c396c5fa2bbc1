// Stand-in for the Unity engine: which script fields Unity serializes, and the values serialization gives them (empty strings, arrays, lists).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class SerializedFields
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> s_Cache = new Dictionary<Type, FieldInfo[]>();

		internal static bool IsEngineType(Type t)
		{
			return t.Assembly == typeof(Object).Assembly;
		}

		// The serialized fields a game type declares (and its game base types); engine types are left alone.
		internal static FieldInfo[] Of(Type type)
		{
			lock (s_Cache)
			{
				FieldInfo[] result;
				if (s_Cache.TryGetValue(type, out result))
					return result;
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					if (IsEngineType(t))
						continue;
					foreach (FieldInfo f in t.GetFields(Flags))
					{
						if (IsSerialized(f))
							list.Add(f);
					}
				}
				result = list.ToArray();
				s_Cache[type] = result;
				return result;
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
				return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
				return false;
			return CanSerialize(f.FieldType);
		}

		static bool CanSerialize(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			// Any non-generic struct counts here, with or without [Serializable]; Unity serializes
			// a custom struct only when it carries [Serializable], its own built-in structs such
			// as Vector3 aside.
			if (t.IsValueType)
				return !t.IsGenericType || t.IsDefined(typeof(SerializableAttribute), false);
			if (t.IsArray)
				return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsListElement(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsListElement(t.GetGenericArguments()[0]);
			return IsSerializableClass(t);
		}

		static bool IsListElement(Type e)
		{
			if (e.IsArray || (e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)))
				return false;
			return CanSerialize(e);
		}

		internal static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
				&& t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		// Gives null serialized fields the values Unity's serialization gives them.
		internal static void ApplyDefaults(object target)
		{
			ApplyDefaults(target, 0);
		}

		static void ApplyDefaults(object target, int depth)
		{
			foreach (FieldInfo f in Of(target.GetType()))
			{
				if (f.GetValue(target) != null)
					continue;
				Type t = f.FieldType;
				if (t == typeof(string))
					f.SetValue(target, "");
				else if (t.IsArray)
					f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
					f.SetValue(target, Activator.CreateInstance(t));
				else if (IsSerializableClass(t) && depth < 7)
				{
					// Nested objects are made only while depth is below 7, so at most seven nested
					// levels get them here; Unity's serializer has a depth limit of 10.
					object value = Activator.CreateInstance(t, true);
					if (!IsEngineType(t))
						ApplyDefaults(value, depth + 1);
					f.SetValue(target, value);
				}
			}
		}

		// A copy of a serialized value for a clone: object references remapped into the clone.
		internal static object Copy(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null)
				return null;
			Object o = value as Object;
			if (!ReferenceEquals(o, null))
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = value.GetType();
			if (t.IsValueType || value is string)
				return value;
			Array array = value as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(Copy(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value)
					copy.Add(Copy(item, map, depth + 1));
				return copy;
			}
			if (value is UnityEventBase)
				return ((UnityEventBase)value).CopyPersistent(map);
			if (IsSerializableClass(t) && depth < 7)
			{
				object copy = Activator.CreateInstance(t, true);
				foreach (FieldInfo f in Of(t))
					f.SetValue(copy, Copy(f.GetValue(value), map, depth + 1));
				return copy;
			}
			return value;
		}
	}
}
