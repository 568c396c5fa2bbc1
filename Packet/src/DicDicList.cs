using System.Collections.Generic;

public class DicDicList<T1, T2, T3> : Dictionary<T1, DicList<T2, T3>>
{
	public List<T3> this[T1 key1, T2 key2]
	{
		get
		{
			DicList<T2, T3> inner;
			// Null rather than an empty list when either key is missing.
			return TryGetValue(key1, out inner) ? inner.GetSafe(key2) : null;
		}
	}

	// default past the end; a write past the end grows the list with defaults
	public T3 this[T1 key1, T2 key2, int index]
	{
		get
		{
			DicList<T2, T3> inner;
			// Default when either key is missing or index is at or past the end.
			return TryGetValue(key1, out inner) ? inner[key2, index] : default(T3);
		}
		set
		{
			DicList<T2, T3> inner;
			if (!TryGetValue(key1, out inner))
			{
				inner = new DicList<T2, T3>();
				this[key1] = inner;
			}
			List<T3> list = inner.GetSafe(key2);
			if (list == null)
			{
				list = new List<T3>();
				inner[key2] = list;
			}
			// Pads with defaults so index becomes valid: index 3 on an empty list adds four
			// defaults, then sets the last.
			while (list.Count <= index)
			{
				list.Add(default(T3));
			}
			list[index] = value;
		}
	}

	// copies every level, so the clone's dictionaries and lists are its own
	public DicDicList<T1, T2, T3> Clone()
	{
		DicDicList<T1, T2, T3> ret = new DicDicList<T1, T2, T3>();
		foreach (KeyValuePair<T1, DicList<T2, T3>> pair in this)
		{
			DicList<T2, T3> inner = new DicList<T2, T3>();
			foreach (KeyValuePair<T2, List<T3>> p in pair.Value)
			{
				inner[p.Key] = new List<T3>(p.Value);
			}
			ret[pair.Key] = inner;
		}
		return ret;
	}
}
