/*
 * Describes one NPC's costume as a list of part prototypes along with gender, animation name and
 * skin tone. It can find a part by name, replace its face parts with those of another NPC, and
 * build short labels for its body parts.
 */
using System.Collections.Generic;
public class NPCCostumeInfo
{
    public List<NPCCostumePrototype> parts;
    public Gender gender;
    public string anim;
    public string skinTone;


    /// <summary>
    /// Linear search that returns the first part with a matching name, or null when no part
    /// matches.
    /// </summary>
    public NPCCostumePrototype GetPartByPartName(string partName)
    {
        for (int i = 0; i < parts.Count; i++)
        {
            if (parts[i].partName == partName)
            {
                return parts[i];
            }
        }
        return null;

    }

    public void SetFaceByOtherNpcInfo(NPCCostumeInfo other)
    {
        // Face parts are those typed Face or named fc; they are collected first and removed
        // afterward, because removing inside the index loop would skip the element that follows
        // each removal.
        List<NPCCostumePrototype> del = new List<NPCCostumePrototype>();
        for (int i = 0; i < parts.Count; i++)
        {
            NPCCostumePrototype p = parts[i];
            if (p.partType == PartType.Face || p.partName == Part.fc)
            {
                del.Add(p);
            }
        }
        for (int i = 0; i < del.Count; i++)
        {
            parts.Remove(del[i]);
        }

        // The same prototype instances as other's are added, so both NPCs share those face
        // objects.
        for (int i = 0; i < other.parts.Count; i++)
        {
            NPCCostumePrototype p = other.parts[i];
            if (p.partType == PartType.Face || p.partName == Part.fc)
            {
                parts.Add(p);
            }
        }
    }

    public List<CostumeInfo> GetSimpleCostumeInfo()
    {
        List<CostumeInfo> r = new List<CostumeInfo>();
        foreach (NPCCostumePrototype p in parts)
        {
            // Body parts whose asset name contains "def" are skipped; the label is built like
            // "shirt01(ub)" for asset shirt01 and part ub.
            if (p.partType == PartType.Body && !p.assetName.Contains("def"))
            {
                string a = string.Format("{0}({1})", p.assetName, p.partName);
                r.Add(new CostumeInfo(p.partName, a, p.p, false));
            }

        }
        return r;
    }
}
