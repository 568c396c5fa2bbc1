/*
 * Add creates a key's list on first use, and the index getter returns default for a missing key or
 * an index past the end.
 */
using System.Collections.Generic;

public class DicList<T1, T2> : Dictionary<T1, List<T2>>
{
	public T2 this[T1 key, int index]
	{
		get
		{
			List<T2> list;
			return TryGetValue(key, out list) && index < list.Count ? list[index] : default(T2);
		}
	}

	public void Add(T1 key, T2 value)
	{
		List<T2> list;
		if (!TryGetValue(key, out list))
		{
			list = new List<T2>();
			this[key] = list;
		}
		list.Add(value);
	}

	public List<T2> GetSafe(T1 key)
	{
		List<T2> list;
		return TryGetValue(key, out list) ? list : null;
	}
}
