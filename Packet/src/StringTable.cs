using System.Collections.Generic;

public class StringTable : StringMap, IDef2, IEmbededDef, IDef
{
	/// <summary>
	/// IDef
	/// </summary>
    void IDef.OnCreate()
	{
	}

    /// <summary>
	/// IDef2
	/// </summary>
	void IDef2.OnLateCreate()
	{
		// Runs after every item of the reply is set, so each mapper sees the final merged table.
		foreach (var listener in listeners)
		{
			listener.Value.OnSTChanged();
		}
	}
	
	/// <summary>
    /// 리소스 내장 StringTable 에서 없는 항목만 추가한다.
	/// </summary>
    void IEmbededDef.OnCreate(object embededDef)
    {
		if (embededDef != null)
		{
			var embededST = embededDef as StringTable;
            foreach (var kv in embededST)
            {
                if (!this.ContainsKey(kv.Key))
				{
                	this.Add(kv.Key, kv.Value);
				}
            }
		}
    }

    /// <summary>
    /// stringtable 이 초기화된 이후에
    /// stringTable 의 값을 대치시키는 정책이다.
    /// </summary>
    private static Dictionary<int, StringTableMapper> listeners = new Dictionary<int, StringTableMapper>();
	public static void RegisterListener(StringTableMapper mapper)
	{
		// Keyed by GetHashCode, so mappers with equal hash codes replace each other, and
		// registering the same mapper twice keeps one entry.
		listeners[mapper.GetHashCode()] = mapper;
	}

	public static void UnregisterListener(StringTableMapper mapper)
	{
		int key = mapper.GetHashCode();
		if (listeners.ContainsKey(key))
		{
			listeners.Remove(key);
		}
	}
}
