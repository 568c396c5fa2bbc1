using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

// JSON through Newtonsoft.Json: public fields and settable properties (no delegates), enums as names, DateTime as ISO 8601 UTC,
// whole numbers in object slots as int (long when too large), as the callers cast them.
public static class JsonMapper
{
	/// <summary>
	/// DateParseHandling.None keeps date-like strings as strings in object slots while DateTime
	/// members still parse; JSON members with no matching field are dropped instead of failing.
	/// </summary>
	private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
	{
		ContractResolver = new MemberResolver(),
		Converters = { new StringEnumConverter(), new ObjectSlotConverter() },
		DateTimeZoneHandling = DateTimeZoneHandling.Utc,
		DateParseHandling = DateParseHandling.None,
		MissingMemberHandling = MissingMemberHandling.Ignore,
	};

	public static string Serialize(object obj)
	{
		return JsonConvert.SerializeObject(obj, settings);
	}

	public static string Serialize<T>(T obj)
	{
		// Goes through the object overload, so the runtime type, not T, decides which members are
		// written.
		return Serialize((object)obj);
	}

	public static T Deserialize<T>(string json)
	{
		return JsonConvert.DeserializeObject<T>(json, settings);
	}

	public static object Deserialize(string json, Type type)
	{
		return JsonConvert.DeserializeObject(json, type, settings);
	}

	// an object slot (List<object>, Dictionary<string, object>, object): a whole number that fits is an int; the rest as Newtonsoft reads it
	private class ObjectSlotConverter : JsonConverter
	{
		/// <summary>
		/// Read-only: writing an object slot falls back to Newtonsoft's own handling.
		/// </summary>
		public override bool CanWrite { get { return false; } }

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(object);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// Newtonsoft reads whole numbers as long: 42 comes back as int 42, while 3000000000
			// stays long.
			if (reader.TokenType == JsonToken.Integer && reader.Value is long && (long)reader.Value >= int.MinValue && (long)reader.Value <= int.MaxValue)
			{
				return (int)(long)reader.Value;
			}
			JToken token = JToken.ReadFrom(reader);
			// Scalars come back unwrapped (string, double, bool or null); arrays and objects stay
			// JArray or JObject.
			return token is JValue ? ((JValue)token).Value : token;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}

	private class MemberResolver : DefaultContractResolver
	{
		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			PropertyInfo pi = member as PropertyInfo;
			// __sendData, delegate-typed members and properties with no public setter are skipped
			// in both directions.
			if (member.Name == "__sendData" || typeof(Delegate).IsAssignableFrom(property.PropertyType) || (pi != null && pi.GetSetMethod() == null))
			{
				property.Ignored = true;
			}
			// a null read into a plain value type (e.g. a DateTime not yet set) leaves its default
			if (property.PropertyType.IsValueType && Nullable.GetUnderlyingType(property.PropertyType) == null)
			{
				property.NullValueHandling = NullValueHandling.Ignore;
			}
			return property;
		}
	}
}
