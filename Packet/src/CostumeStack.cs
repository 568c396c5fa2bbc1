/*
 * Tracks the costumes worn by one `LayeredAvatar`, keyed by costume name. `Set` first removes
 * every worn costume that `HasCommonPart` reports as conflicting, then stores the new one. It then
 * applies either its skin tone or its parts and palette to the avatar. Removal drops the entry and
 * undoes its avatar changes through `RemoveFor`. `Has`, `GetByItemId` and `SetByItemId` search by
 * each costume's `di`, not by key.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class CostumeStack
{
    private LayeredAvatar avatar;
    private Dictionary<string, CostumeInfo> stack = new Dictionary<string, CostumeInfo>();

    public CostumeStack(LayeredAvatar avatar)
    {
        this.avatar = avatar;
    }

    /// <summary>
    /// Compares `di`, not the dictionary key.
    /// </summary>
    public bool Has(string costumeName)
    {
        foreach (KeyValuePair<string, CostumeInfo> kv in stack)
        {
            if (kv.Value.di == costumeName)
                return true;
        }
        return false;
    }

    public CostumeInfo Get(string costumeName)
    {
        // The dictionary indexer throws `KeyNotFoundException` for an unknown name.
        return stack[costumeName];
    }

    public CostumeInfo GetByItemId(string itemId)
    {
        foreach (KeyValuePair<string, CostumeInfo> kv in stack)
        {
            if (kv.Value.di == itemId)
                return kv.Value;
        }
        return null;
    }

    /// <summary>
    /// Replaces only the first entry whose `di` matches, keeping its key, and does not touch the
    /// avatar. It does nothing if no entry matches.
    /// </summary>
    public void SetByItemId(string itemId, CostumeInfo costume)
    {
        string matchedKey = null;
        foreach (KeyValuePair<string, CostumeInfo> kv in stack)
        {
            if (kv.Value.di == itemId)
            {
                matchedKey = kv.Key;
                break;
            }
        }

        if (!StringExtentions.IsNullOrEmpty(matchedKey))
        {
            stack[matchedKey] = costume;
        }
    }

    public List<CostumeInfo> GetList()
    {
        List<CostumeInfo> ret = new List<CostumeInfo>();
        foreach (KeyValuePair<string, CostumeInfo> kv in stack)
        {
            ret.Add(kv.Value);
        }
        return ret;
    }

    public List<string> GetNameList()
    {
        List<string> ret = new List<string>();
        foreach (KeyValuePair<string, CostumeInfo> kv in stack)
        {
            ret.Add(kv.Key);
        }
        return ret;
    }

    /// <summary>
    /// Loads a text asset named `costumeName` + ".txt" and deserializes it. It returns false if the
    /// asset is missing or does not deserialize.
    /// </summary>
    public bool Set(string costumeName, bool setDefaultPaletteWhenNotExist = false)
    {
        TextAsset ta = ABManager.LoadAsset(costumeName + ".txt") as TextAsset;
        if (ta == null)
        {
            return false;
        }

        CostumeInfo costume = JsonMapper.Deserialize<CostumeInfo>(ta.text);

        if (costume == null)
        {
            return false;
        }

        return Set(costumeName, costume, setDefaultPaletteWhenNotExist);
    }

    public bool Set(string costumeName, CostumeInfo costume, bool setDefaultPaletteWhenNotExist = false)
    {
        // Conflicting keys are gathered before removal, because each `Remove` changes `stack` and
        // would break the enumeration. Each removal also strips that costume's parts from the
        // avatar.
        List<string> keysToRemove = new List<string>();
        foreach (KeyValuePair<string, CostumeInfo> kv in stack)
        {
            if (kv.Value.HasCommonPart(costume) == true)
                keysToRemove.Add(kv.Key);
        }

        for (int i = 0; i < keysToRemove.Count; i++)
            this.Remove(keysToRemove[i]);

        this.stack[costumeName] = costume;

        // A skin-tone costume only sets the tone. Otherwise each part entry is applied along with
        // the costume's single palette list `p`.
        if (costume.st != null)
            avatar.SetSkinTone(costume.st);
        else
        {
            foreach (PartType type in Enum.GetValues(typeof(PartType)))
            {
                Dictionary<string, string> list = costume.GetParts(type);
                if (list == null) continue;
                foreach (KeyValuePair<string, string> kv in list)
                {
                    avatar.SetPart(type, kv.Key, kv.Value); // part
                    avatar.SetPalette(type, kv.Key, costume.p); // palette
                }
            }
        }
        return true;
    }
    
    public void Remove(string costumeName)
    {
        CostumeInfo ci;
        if (!stack.TryGetValue(costumeName, out ci))
            return;

        stack.Remove(costumeName);
        RemoveFor(ci);
    }

    public void Remove(CostumeInfo costume)
    {
        // Matches with `SameCostumes`, which does not check palettes here, and removes only the
        // first match. The break is needed because the removal invalidates the enumerator.
        foreach (KeyValuePair<string, CostumeInfo> kv in stack)
        {
            if (kv.Value.SameCostumes(costume))
            {
                RemoveFor(kv.Value);
                stack.Remove(kv.Key);
                break;
            }
        }
    }

    /// <summary>
    /// For a skin-tone costume, the tone goes back to "white" when gender is `Gender.w` and to
    /// "normal" otherwise. For any other costume, every part key it listed is removed from the
    /// avatar.
    /// </summary>
    private void RemoveFor(CostumeInfo ci)
    {
        if (ci.st != null)
        {
            if (avatar.gender == Gender.w)
                avatar.SetSkinTone("white");
            else
                avatar.SetSkinTone("normal");
        }
        else
        {
            foreach (PartType type in Enum.GetValues(typeof(PartType)))
            {
                Dictionary<string, string> list = ci.GetParts(type);
                if (list == null) continue;
                foreach (KeyValuePair<string, string> kv in list)
                {
                    avatar.RemovePart(type, kv.Key);
                }
            }
        }
    }
    /// <summary>
    /// Undoes each costume on the avatar, then clears the map after the loop rather than during it.
    /// </summary>
    public void ResetAll()
    {
        foreach (KeyValuePair<string, CostumeInfo> kv in stack)
        {
            RemoveFor(kv.Value);
        }
        stack.Clear();
    }
}
