/*
 * One static shared instance maps each costume name to its `CostumeTypeTag`. It also filters names
 * by type and required tags.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

/*
 * 현재 설정된 tag를 사용, 저장하기 위해 있는 객체
 */
public class CostumeTagManager
{
    static CostumeTagManager instance = new CostumeTagManager();

    Dictionary<string, CostumeTypeTag> costumeMap = new Dictionary<string, CostumeTypeTag>();

    public CostumeTagManager() { }
    public static CostumeTagManager Instance
    {
        get { return instance; }
    }

    public int Count
    {
        get { return instance.costumeMap.Count; }
    }

    public bool IsLoaded { get; set; }

    public CostumeTypeTag GetCostumeTag(string costumeName)
    {
        CostumeTypeTag ret;
        if (costumeMap.TryGetValue(costumeName, out ret))
            return ret;
        else
            return null;
    }

    public void SetCostumeTag(string costumeName, string type, List<string> tag)
    {
        // Converting to a `HashSet` collapses duplicate tags.
        SetCostumeTag(costumeName, type, new HashSet<string>(tag));
    }

    public void SetCostumeTag(string costumeName, string type, HashSet<string> tag)
    {
        SetCostumeTag(costumeName, new CostumeTypeTag(type, tag));
    }

    public void SetCostumeTag(string costumeName, CostumeTypeTag costumeTypeTag)
    {
        this.costumeMap[costumeName] = costumeTypeTag;
    }

    /// <summary>
    /// A costume matches when its type equals the filter's type and the filter's tags are a subset
    /// of its own tags. A filter with tags {a} matches {a, b} but not {b}. An empty tag set matches
    /// every costume of that type.
    /// </summary>
    public HashSet<string> GetFilteredCostumeNames(CostumeTypeTag filter)
    {
        HashSet<string> modelnames = new HashSet<string>();
        foreach (KeyValuePair<string, CostumeTypeTag> modelTag in costumeMap)
        {
            string modelname = modelTag.Key;

            if (string.Equals(modelTag.Value.Type, filter.Type) && filter.GetTag().IsSubsetOf(modelTag.Value.GetTag()))
                modelnames.Add(modelname);
        }
        return modelnames;
    }
}
