/*
 * One static shared instance maps each costume name to its `CostumeMaterial`. Lookups of unknown
 * names return null, and a set replaces any earlier entry under the same name.
 */
using System.Collections.Generic;

/*
 * 현재 설정된 material을 사용, 저장하기 위해 있는 객체
 */
public class CostumeMaterialManager
{
    static CostumeMaterialManager instance = new CostumeMaterialManager();

    Dictionary<string, CostumeMaterial> costumeMap = new Dictionary<string, CostumeMaterial>();

    public CostumeMaterialManager() { }
    public static CostumeMaterialManager Instance
    {
        get { return instance; }
    }

    public int Count
    {
        get { return instance.costumeMap.Count; }
    }

    public bool IsLoaded { get; set; }

    public CostumeMaterial GetCostumeMaterial(string costumeName)
    {
        CostumeMaterial ret;
        if (costumeMap.TryGetValue(costumeName, out ret))
            return ret;
        else
            return null;
    }

    public void SetCostumeMaterial(string costumeName, Dictionary<string, int> materials)
    {
        // Wraps the dictionary in a new `CostumeMaterial` before storing it.
        SetCostumeMaterial(costumeName, new CostumeMaterial(materials));
    }

    public void SetCostumeMaterial(string costumeName, CostumeMaterial costumeMaterial)
    {
        // The indexer overwrites an existing name instead of throwing. It stores the reference as
        // given.
        this.costumeMap[costumeName] = costumeMaterial;
    }
}
