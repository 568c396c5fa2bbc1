// Stand-in for the Unity engine: the serialized values of the game's prefabs that a blank placeholder takes (Resources/prefabValues.txt).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	// prefabValues.txt: by script type name, its fields' values. A string, number or array is a plain field's value, or for an object field
	// the Resources path of the prefab it refers to (null: none, a part the code sets itself; "/a/b": the part at that path under the
	// script's own object, e.g. a counter that stands deep in its row); an object shapes the blank part the field
	// holds, an array of objects each part an array field holds (see PrefabPlaceholder.Shape: a part's events name the script's handlers
	// the prefab's listeners call); a name "/a/b" shapes a child of the script's own object ("/" the object itself). A prefab without a script (e.g. a bundle's) is shaped by its name's entry.
	internal static class PrefabValues
	{
		static readonly Dictionary<Type, Dictionary<string, JsonElement>> s_Cache = new Dictionary<Type, Dictionary<string, JsonElement>>();
		static JsonElement s_File;
		static string s_Path;
		// the engine's structs (Vector3...) keep their values in fields
		static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions { IncludeFields = true };

		// the values given for a script's fields, its own over its base types'
		internal static Dictionary<string, JsonElement> Of(Type script)
		{
			lock (s_Cache)
			{
				Load();
				Dictionary<string, JsonElement> result;
				if (s_Cache.TryGetValue(script, out result))
					return result;
				result = new Dictionary<string, JsonElement>();
				for (Type t = script; t != null && s_File.ValueKind == JsonValueKind.Object; t = t.BaseType)
				{
					JsonElement entry;
					if (s_File.TryGetProperty(t.Name, out entry))
						Add(result, entry);
				}
				s_Cache[script] = result;
				return result;
			}
		}

		// the shape of a prefab that carries no script (e.g. a bundle's), given by its name
		internal static JsonElement Named(string prefab)
		{
			lock (s_Cache)
			{
				JsonElement entry;
				return Load().ValueKind == JsonValueKind.Object && s_File.TryGetProperty(prefab, out entry) ? entry : default(JsonElement);
			}
		}

		static JsonElement Load()
		{
			string path = Path.Combine(EngineLoop.resourcesPath, "prefabValues.txt");
			if (s_Path != path)
			{
				s_Path = path;
				s_Cache.Clear();
				s_File = File.Exists(path) ? JsonDocument.Parse(File.ReadAllText(path)).RootElement : default(JsonElement);
			}
			return s_File;
		}

		// the fields of one entry, those already given kept
		internal static Dictionary<string, JsonElement> Add(Dictionary<string, JsonElement> fields, JsonElement entry)
		{
			foreach (JsonProperty p in entry.EnumerateObject())
			{
				if (!fields.ContainsKey(p.Name))
					fields[p.Name] = p.Value;
			}
			return fields;
		}

		// a field's value: an object field's refers to a prefab by its Resources path, or is null (a part the code sets itself)
		internal static object Read(JsonElement value, Type type)
		{
			if (value.ValueKind == JsonValueKind.Null)
				return null;
			if (typeof(Object).IsAssignableFrom(type))
				return Resources.Load(value.GetString(), type);
			return value.Deserialize(type, s_Options);
		}

		// an engine component type by its name, or a game script's
		internal static Type ComponentType(string name)
		{
			return typeof(Object).Assembly.GetType("UnityEngine." + name) ?? Resources.ScriptType(name);
		}
	}
}
