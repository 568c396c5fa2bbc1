/*
 * Maps costume names to their CostumeConcept through a static instance created at type
 * initialisation. All three setter overloads end in the CostumeConcept one, which replaces any
 * existing entry for that name. Unknown names return null from the lookup.
 */
using System.Collections.Generic;

public class CostumeConceptManager
{
    private static CostumeConceptManager instance = new CostumeConceptManager();

    public static CostumeConceptManager Instance
    {
        get
        {
            return instance;
        }
    }

    public int Count
    {
        get
        {
            // Counts the static instance's map, not the map of the object the property is read on.
            return instance.costumeMap.Count;
        }
    }

    public bool IsLoaded
    {
        get;
        set;
    }

    Dictionary<string, CostumeConcept> costumeMap = new Dictionary<string, CostumeConcept>();
    
    public CostumeConcept GetCostumeConcept(string costumeName)
    {
        CostumeConcept concept;
        // TryGetValue throws ArgumentNullException for a null name.
        if (costumeMap.TryGetValue(costumeName, out concept))
        {
            return concept;
        }
        return null;
    }

    public void SetCostumeConcept(string costumeName, List<string> concept)
    {
        SetCostumeConcept(costumeName, new HashSet<string>(concept));
    }

    public void SetCostumeConcept(string costumeName, HashSet<string> concept)
    {
        SetCostumeConcept(costumeName, new CostumeConcept(concept));
    }

    public void SetCostumeConcept(string costumeName, CostumeConcept costumeTypeTag)
    {
        // Adds or overwrites, and keeps the object by reference, so later edits to it change the
        // registered entry.
        costumeMap[costumeName] = costumeTypeTag;
    }
}
