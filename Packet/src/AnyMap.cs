using System.Collections.Generic;

// Values of any type by name.
public class AnyMap : Dictionary<string, object>
{
	public void AddRange(AnyMap other)
	{
		if (other == null)
		{
			return;
		}
		foreach (KeyValuePair<string, object> pair in other)
		{
			// Values from other overwrite same keys; a null map adds nothing.
			this[pair.Key] = pair.Value;
		}
	}

	// default when absent or of another type
	public T Get<T>(string key)
	{
		object value;
		// A stored null also gives default, since null is no T.
		return TryGetValue(key, out value) && value is T ? (T)value : default(T);
	}
}
