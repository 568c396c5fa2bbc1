/*
 * The two-key getter returns default when either level lacks its key, and the setter creates the
 * inner dictionary on the first write for key1.
 */
using System.Collections.Generic;

public class DicDic<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>>
{
	public T3 this[T1 key1, T2 key2]
	{
		get
		{
			Dictionary<T2, T3> inner;
			T3 value;
			return TryGetValue(key1, out inner) && inner.TryGetValue(key2, out value) ? value : default(T3);
		}
		set
		{
			Dictionary<T2, T3> inner;
			if (!TryGetValue(key1, out inner))
			{
				inner = new Dictionary<T2, T3>();
				this[key1] = inner;
			}
			inner[key2] = value;
		}
	}

	// copies both levels, so the clone's inner dictionaries are its own
	public DicDic<T1, T2, T3> Clone()
	{
		DicDic<T1, T2, T3> ret = new DicDic<T1, T2, T3>();
		foreach (KeyValuePair<T1, Dictionary<T2, T3>> pair in this)
		{
			// The inner entries are copied, but the T3 values themselves are shared when T3 is a
			// reference type.
			ret[pair.Key] = new Dictionary<T2, T3>(pair.Value);
		}
		return ret;
	}
}
