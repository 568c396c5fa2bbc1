/*
 * Tracks a layered avatar's costumes by category while they are edited, then writes the result
 * back to the avatar. Init copies the avatar's costumes into an initial map and then into a
 * working map. Undress and the list form of Save edit the working map; they fall back to initial
 * entries and keep the combined "lbub" slot apart from "lb" and "ub". Save and SaveNotApply
 * rebuild the avatar from the working map, so they need Init to have stored the avatar first.
 */
using System.Collections;
using System.Collections.Generic;

public class AvatarDressSaver
{
  
    private LayeredAvatar _avatar;

    /// <summary>
    /// Costumes as of Init, keyed by type; undressed or displaced slots are refilled from here
    /// rather than left empty.
    /// </summary>
    Dictionary<string, CostumeInfo> initialCostumeInfoMap = new Dictionary<string, CostumeInfo>();
    Dictionary<string, CostumeInfo> currentCostumeInfoMap = new Dictionary<string, CostumeInfo>();
    Dictionary<string, CostumeInfo> willBeSavedCostumeInfoMap = new Dictionary<string, CostumeInfo>();

    public AvatarDressSaver()
    {
    }

    public void Init(LayeredAvatar avatar)
    {
        _avatar = avatar;

        // Back-up avatar costume as list.
        List<CostumeInfo> backupCostumes = avatar.GetCostumeList();

        // The initial map is not cleared here, so types from an earlier Init stay unless Fini ran;
        // if two costumes share a type, the later one in the list wins.
        for (int i = 0; i < backupCostumes.Count; ++i)
        {
            CostumeInfo oneInfo = backupCostumes[i];
            initialCostumeInfoMap[oneInfo.type] = oneInfo;
        }

        Reset();
    }

    public void Reset()
    {
        currentCostumeInfoMap.Clear();

        foreach (KeyValuePair<string, CostumeInfo> pair in initialCostumeInfoMap)
        {
            currentCostumeInfoMap[pair.Key] = pair.Value;
        }
    }

    public void Fini()
    {
        initialCostumeInfoMap.Clear();
        currentCostumeInfoMap.Clear();
        willBeSavedCostumeInfoMap.Clear();

        _avatar = null;
    }

    /// <summary>
    /// The category is removed first, then its initial costume is put back if it had one. For
    /// example, with initial {lb:A, ub:B} and current {lb:C, ub:D}, Undress("lb") leaves {lb:A,
    /// ub:D}. Undressing "lb" or "ub" while the other half is absent and an initial "lbub" exists
    /// brings back that "lbub" instead.
    /// </summary>
    public void Undress(string category)
    {
        currentCostumeInfoMap.Remove(category);

        // When this category is "lbub", "lb" or "ub" are removed.
        // take back the informations about "lb" or "ub" or "lbub".
        if (category == "lbub")
        {
            if (initialCostumeInfoMap.ContainsKey("ub"))
                currentCostumeInfoMap["ub"] = initialCostumeInfoMap["ub"];
            if (initialCostumeInfoMap.ContainsKey("lb"))
                currentCostumeInfoMap["lb"] = initialCostumeInfoMap["lb"];
            if (initialCostumeInfoMap.ContainsKey("lbub"))
                currentCostumeInfoMap["lbub"] = initialCostumeInfoMap["lbub"];
        }
        // If "lb" is removed and "ub" is not currently worn, the initial "lbub" is restored.
        else if (category == "lb" && currentCostumeInfoMap.ContainsKey("ub") == false && initialCostumeInfoMap.ContainsKey("lbub"))
        {
            currentCostumeInfoMap["lbub"] = initialCostumeInfoMap["lbub"];
        }
        else if (category == "ub" && currentCostumeInfoMap.ContainsKey("lb") == false && initialCostumeInfoMap.ContainsKey("lbub"))
        {
            currentCostumeInfoMap["lbub"] = initialCostumeInfoMap["lbub"];
        }
        else
        {
            if (initialCostumeInfoMap.ContainsKey(category))
                currentCostumeInfoMap[category] = initialCostumeInfoMap[category];
        }
    }

    /// <summary>
    /// Builds the list from the working map and sends it in a dress-change packet only for the main
    /// avatar. It then replaces the avatar's costumes with that list and returns the request from
    /// Apply(false).
    /// </summary>
    public AsyncRequest<bool> Save()
    {
        // List 형식으로 바뀐 Costume List
        List <CostumeInfo> costumeList = GetAsList();

        // Send packet for dress change.
        if (_avatar.IsMainAvatar)
        {
            Packet.DressChange packet = new Packet.DressChange(GetAsList());
            packet.Send(null, null);
        }

        // 기존 아바타의 Costume은 초기화
        _avatar.ResetCostume();

        for (int i = 0; i < costumeList.Count; ++i)
        {
            // 0. default_0, 1. default_1...
            _avatar.SetCostume("default_" + i, costumeList[i]);
        }

        AvatarManager.KeepFaceAndSkinColorSameMainAndGameAvatar(_avatar.IsMainAvatar);
        return _avatar.Apply(false);
    }

    public void SaveNotApply()
    {
        // List 형식으로 바뀐 Costume List
        List<CostumeInfo> costumeList = GetAsList();

        // Send packet for dress change.
        if (_avatar.IsMainAvatar)
        {
            Packet.DressChange packet = new Packet.DressChange(GetAsList());
            packet.Send(null, null);
        }

        // 기존 아바타의 Costume은 초기화
        _avatar.ResetCostume();

        for (int i = 0; i < costumeList.Count; ++i)
        {
            // 0. default_0, 1. default_1...
            _avatar.SetCostume("default_" + i, costumeList[i]);
        }

        AvatarManager.KeepFaceAndSkinColorSameMainAndGameAvatar(_avatar.IsMainAvatar);

        _avatar.IsNeedToReload = true;
    }

    /// <summary>
    /// Puts one changed costume into the working map while keeping "lbub" exclusive with "lb"/"ub".
    /// Example: with current {lbub:X} and initial {lb:A, ub:B}, changing "lb" to C restores lb:A
    /// and ub:B, removes lbub, then sets lb:C, giving {lb:C, ub:B}.
    /// </summary>
    void _Save(CostumeInfo changedCostume)
    {
        if (changedCostume.type == "lbub")
        {
            currentCostumeInfoMap.Remove("lb");
            currentCostumeInfoMap.Remove("ub");
        }
        else if (changedCostume.type == "ub" ||
                 changedCostume.type == "lb")
        {
            if (currentCostumeInfoMap.ContainsKey("lbub"))
            {
                if (initialCostumeInfoMap.ContainsKey("ub"))
                    currentCostumeInfoMap["ub"] = initialCostumeInfoMap["ub"];
                if (initialCostumeInfoMap.ContainsKey("lb"))
                    currentCostumeInfoMap["lb"] = initialCostumeInfoMap["lb"];

                currentCostumeInfoMap.Remove("lbub");
            }
        }

        currentCostumeInfoMap[changedCostume.type] = changedCostume;

    }

    /// <summary>
    /// Changes are applied in list order, so a later costume of the same type replaces an earlier
    /// one; the same work as Save() then follows.
    /// </summary>
    public IEnumerator Save(List<CostumeInfo> changedCostumes)
    {
        for (int i = 0; i < changedCostumes.Count; ++i)
        {
            _Save(changedCostumes[i]);
        }

        yield return Save();
    }

    private List<CostumeInfo> GetAsList()
    {
        List<CostumeInfo> allCostume = new List<CostumeInfo>();

        foreach (KeyValuePair<string, CostumeInfo> pair in currentCostumeInfoMap)
        {
            allCostume.Add(pair.Value);
        }

        return allCostume;
    }
}
