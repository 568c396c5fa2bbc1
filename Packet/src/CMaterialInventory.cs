/*
 * Keeps material counts keyed by materialId, built from server CMaterial records and changed
 * through an Add that sums duplicates instead of rejecting them.
 */
using System.Collections.Generic;

// CAccount - CReward
public class CMaterialInventory : Dictionary<string, int>
{
    // deserializer
    public void Initialize(List<CMaterial> materials)
    {
        Clear();
        for (int i = 0; i < materials.Count; i++)
        {
            // Zero or negative counts are skipped, so an absent key means none.
            if (materials[i].cnt > 0)
                Add(materials[i].materialId, materials[i].cnt);
        }
    }

    public CMaterialInventory Clone()
    {
        CMaterialInventory inventory = new CMaterialInventory();
        foreach (var kv in this)
        {
            inventory.Add(kv.Key, kv.Value);
        }

        return inventory;
    }

    public new void Add(string materialId, int cnt)
    {
        if (ContainsKey(materialId))
            this[materialId] += cnt;
        else
            this[materialId] = cnt;
    }

    /// <summary>
    /// Only materials already present are changed; a count of 0 deletes the key, and unknown ids
    /// are ignored.
    /// </summary>
    public void Replace(CMaterial material)
    {
        if (ContainsKey(material.materialId))
        {
            if (material.cnt == 0)
                Remove(material.materialId);
            else
                this[material.materialId] = material.cnt;
        }
    }

    public int GetCnt(string materialId)
    {
        if (ContainsKey(materialId))
            return this[materialId];
        return 0;
    }
}
