/*
 * Holds concept groups, each mapping a group name to its option list, and a string table; GetST
 * returns ST.Get(key), the text the selector shows for group names and options.
 */
using System.Collections.Generic;

public class CostumeConceptDefinition
{
    public Map<List<string>> common;
    public StringMap ST;
    

    private static CostumeConceptDefinition _instance = null;
    public static CostumeConceptDefinition Instance
    {
        get
        {
            return _instance;
        }
    }

    public string GetST(string key)
    {
        return ST.Get(key);
    }
}
