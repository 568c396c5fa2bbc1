/*
 * Holds the materials assigned to one costume as a map from material id to count. The map starts
 * from a given dictionary or another instance; a null source gives an empty map. Add, update and
 * remove calls report whether anything changed, and `GetMaterial` hands out the map itself.
 * `CheckEquals` compares two instances by key and count.
 */
using System.Collections.Generic;
using UnityEngine;

// 각 의상시 입력된 material 정보
public class CostumeMaterial
{
    // 종류 : 수량
    Dictionary<string, int> materials;

    // 생성
    public CostumeMaterial(Dictionary<string, int> materials)
    {
        this.materials = materials.Clone();
    }

    public CostumeMaterial(CostumeMaterial original)
    {
        // A null source gives an empty map, so a costume with no stored materials can still be
        // edited.
        if(original != null)
            materials = original.materials.Clone();
        else
            materials = new Dictionary<string, int>();
    }

    public int MaterialCount
    {
        get { return materials.Count; }
    }

    public bool ContainMaterial(string materialId)
    {
        return materials.ContainsKey(materialId);
    }

    public bool AddOrUpdateMaterial(string materialId, int cnt)
    {
        // Returns false only when the key already holds the same count. It returns true on an add
        // or a changed count, so callers can OR the results to learn whether anything changed.
        if (materials.ContainsKey(materialId) == true && materials[materialId] == cnt) return false;

        materials[materialId] = cnt;

        return true;
    }

    public bool RemoveMaterial(string materialId)
    {
        return materials.Remove(materialId);
    }

    public Dictionary<string, int> GetMaterial()
    {
        // Returns the field itself, so writes by the caller change this instance.
        return materials;
    }

    public void Clear()
    {
        materials.Clear();
    }

    public bool CheckEquals(CostumeMaterial other)
    {
        if (this == other)
            return true;

        if (other == null)
            return false;

        // The count check runs first, so the loop only has to walk this side. If the counts match
        // and every key here is found in the other map with the same value, the key sets are
        // equal.
        if (this.materials.Count != other.materials.Count)
            return false;

        foreach (KeyValuePair<string, int> myMaterials in this.materials)
        {
            if (other.materials.ContainsKey(myMaterials.Key))
            {
                if (myMaterials.Value != other.materials[myMaterials.Key])
                    return false;
            }
            else
                return false;
        }

        return true;
    }
}
