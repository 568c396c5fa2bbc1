/*
 * Describes one costume by its itemId, palette overrides, durability and experience, and resolves
 * it against two sources: the costume prototype table in Def and a per-item JSON asset loaded
 * through ABManager. GetCostumeInfo loads and caches that asset once, then lays the palettes map
 * over it on every call. HasDurability and CanDye both read the prototype's dyeCnt list, and
 * HasDurability first checks the category flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CCostumeItem
{
    public string itemId;
    public Dictionary<string, string> palettes;
    public int durability; //내구도(수리횟수)
    public int exp;

    /// <summary>
    /// Set on the first successful load; a missing asset or a failed parse leaves it null, so the
    /// next call tries again.
    /// </summary>
    private CostumeInfo _cachedCostumeInfo;

    public CCostumeItem()
    {
        // for JsonMapper
    }

    public CostumePrototype GetCostumePrototype()
    {
        if (!Def.costumeDefinition.costumes.ContainsKey(itemId))
            return null;
        return Def.costumeDefinition.costumes[itemId];
    }

    public CostumeInfo GetCostumeInfo()
    {
        if (_cachedCostumeInfo == null)
        {
            TextAsset asset = ABManager.LoadAsset(itemId + ".txt", null) as TextAsset;
            if (asset == null)
                return null;
            CostumeInfo info = JsonMapper.Deserialize<CostumeInfo>(asset.text);
            if (info == null)
                return null;
            if (info.p == null)
                info.p = new List<string>();
            _cachedCostumeInfo = info;
        }

        CostumeInfo costumeInfo = _cachedCostumeInfo;
        // Palette keys are decimal index strings written into the cached list itself, so overrides
        // stay between calls. Example: p has 2 entries and key "4" arrives, so nulls pad indices 2
        // and 3 and the value lands at index 4.
        if (palettes != null)
        {
            foreach (var item in palettes)
            {
                int idx = int.Parse(item.Key);
                if (costumeInfo.p.Count <= idx)
                {
                    while (costumeInfo.p.Count < idx)
                        costumeInfo.p.Add(null);
                    costumeInfo.p.Add(item.Value);
                }
                else
                {
                    costumeInfo.p[idx] = item.Value;
                }
            }
        }

        return costumeInfo;
    }

    public bool HasDurability()
    {
        if (!Def.costumeDefinition.category[GetCostumePrototype().type].hasDurability)
            return false;

        CostumePrototype prototype = GetCostumePrototype();
        if (prototype.dyeCnt.IsNullOrEmpty())
            return false;

        for (int i = 0; i < prototype.dyeCnt.Count; i++)
        {
            if (prototype.dyeCnt[i] != null)
                return true;
        }

        return false;
    }

    public bool CanDye()
    {
        CostumePrototype prototype = GetCostumePrototype();
        if (prototype.dyeCnt.IsNullOrEmpty())
            return false;

        for (int i = 0; i < prototype.dyeCnt.Count; i++)
        {
            if (prototype.dyeCnt[i] != null)
                return true;
        }

        return false;
    }
}
