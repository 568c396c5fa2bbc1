/*
 * Holds shared tag lists, per-type option maps and an `ST` string table used for display names.
 * Callers read the type names and then each type's options.
 */
using System.Collections.Generic;
using UnityEngine;

public class CostumeTagDefinition
{
    public Map<List<string>> common;
    public Map<Map<List<string>>> types;

    public StringMap ST;

    public CostumeTagDefinition()
    {
    }

    static CostumeTagDefinition _instance;
    List<string> typeSTs = new List<string>();
    public static CostumeTagDefinition Instance 
    { 
        get { return _instance; }
    }

    public List<string> GetCostumeTypes()
    {
        // Returns a new list, so changing it does not alter `types`.
        return new List<string>(types.Keys);
    }

    /// <summary>
    /// An unknown type name returns null instead of throwing.
    /// </summary>
    public Map<List<string>> GetTypeOptions(string typeName)
    {
        Map<List<string>> mp;
        if (this.types.TryGetValue(typeName, out mp))
            return mp;

        return null;
    }

    public List<string> GetCostumeTypeST()
    {
        return typeSTs;
    }

    public string GetST(string key)
    {
        return ST.Get(key);
    }
}
