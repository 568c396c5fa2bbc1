/*
 * Builds avatar descriptions from several sources: contest room members, a gender with a costume
 * list, costume holders, NPC definitions, avatar captures, or a default outfit drawn from costume
 * definitions. The description covers gender, costume list, face parts, mannequin, idle animation,
 * shader and background names. Each factory fills a fresh instance and writes face parts into the
 * private compose info. Callers then read the two asset-name lists to load the mannequin, shader,
 * background and, in the first list, the idle clip. Gender is kept as a string and parsed back
 * into the enum whenever an enum value is needed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AvatarDataHolder
{
    /// <summary>
    /// Created per instance and exposed read-only through AvatarComposeInfo; the factories write
    /// face parts and palettes into it.
    /// </summary>
    private AvatarComposeInfo avatarComposeInfo = new AvatarComposeInfo();
    
    public string Gender { get; set; }

    /// <summary>
    /// Enum.Parse is case-sensitive here and throws if Gender is null or not a Gender member name,
    /// so Gender must hold an exact enum name before this is called.
    /// </summary>
    public Gender GetGender() => (Gender)Enum.Parse(typeof(Gender), Gender);

    public string SkinTone { get; set; }

    /// <summary>
    /// Public field; the factories assign it directly, and the NPC factory leaves it as an empty
    /// list.
    /// </summary>
    public List<CostumeInfo> costumeInfo;
    public string MannequinAssetName { get; set; }
    public string BackgroundAssetName { get; set; }
    public string IdleAnimationName { get; set; }
    /// <summary>
    /// Stays null unless a factory is called with justIdle set, or the holder comes from
    /// GetDefaultData; when set, it holds only the idle animation name.
    /// </summary>
    public List<string> ShuffleAnimList { get; set; }
    public string shaderName { get; set; }
    public AvatarComposeInfo AvatarComposeInfo => avatarComposeInfo;

    private static PartInfoEqualityComparer partInfoComparer = new PartInfoEqualityComparer();
    /// <summary>
    /// Source of BackgroundAssetName for the member and gender-based factories; it currently holds
    /// a single name.
    /// </summary>
    public static List<string> _TestBgs = new List<string> { "bg_03", };

    /// <summary>
    /// Returns null for a null member. Face parts are named from the gender string: a gender of "X"
    /// gives face assets "X_fdef" and the mannequin "X_empty".
    /// </summary>
    public static AvatarDataHolder Make(CContestGameRoom.Member member, string animCategory = "stand", bool justIdle = false)
    {
        AvatarDataHolder avatarDataHolder = null;
        if (member != null)
        {
            avatarDataHolder = new AvatarDataHolder();

            avatarDataHolder.Gender = member.gender;
            avatarDataHolder.costumeInfo = member.costumesInGame;
            avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "eyeball", member.gender + "_fdef", false);
            avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "eyebrow", member.gender + "_fdef", false);
            avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "eyelid", member.gender + "_fdef", false);
            avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "nose", member.gender + "_fdef", false);
            avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "lip", member.gender + "_fdef", false);
            avatarDataHolder.MannequinAssetName = avatarDataHolder.Gender + "_empty";
            // member.gender must exactly match a Gender name, or Enum.Parse throws and no holder
            // is returned.
            avatarDataHolder.IdleAnimationName = Def.animDefinition.GetRandomAnimName(
                (Gender)Enum.Parse(typeof(Gender), avatarDataHolder.Gender), animCategory);
            avatarDataHolder.shaderName = "ss_default";
            if (justIdle)
            {
                avatarDataHolder.ShuffleAnimList = new List<string>() { avatarDataHolder.IdleAnimationName };
            }
			avatarDataHolder.BackgroundAssetName = _TestBgs.GetRandom();
        }
        return avatarDataHolder;
    }
	
    /// <summary>
    /// Unlike the member overload, there is no null check; gender.ToString() yields the enum name,
    /// so the parse for the idle animation round-trips it.
    /// </summary>
    public static AvatarDataHolder Make(Gender gender, List<CostumeInfo> costumes, string animCategory = "stand", bool justIdle = false)
    {
        AvatarDataHolder avatarDataHolder = new AvatarDataHolder();

        avatarDataHolder.Gender = gender.ToString();
        // The caller's list reference itself is stored, so later edits to that list show up in
        // this holder.
        avatarDataHolder.costumeInfo = costumes;
        avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "eyeball", gender + "_fdef", false);
        avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "eyebrow", gender + "_fdef", false);
        avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "eyelid", gender + "_fdef", false);
        avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "nose", gender + "_fdef", false);
        avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "lip", gender + "_fdef", false);
        avatarDataHolder.MannequinAssetName = avatarDataHolder.Gender + "_empty";
        avatarDataHolder.IdleAnimationName = Def.animDefinition.GetRandomAnimName(
            (Gender)Enum.Parse(typeof(Gender), avatarDataHolder.Gender), animCategory);
        avatarDataHolder.shaderName = "ss_default";
        if (justIdle)
        {
            avatarDataHolder.ShuffleAnimList = new List<string>() { avatarDataHolder.IdleAnimationName };
        }
		avatarDataHolder.BackgroundAssetName = _TestBgs.GetRandom();
        return avatarDataHolder;
    }
 

    /// <summary>
    /// Delegates to the gender-and-costume overload, so the result is identical; holder must be
    /// non-null, since its fields are read before any check.
    /// </summary>
    public static AvatarDataHolder Make(CCharacterCostumeHolder holder, string animCategory = "stand", bool justIdle = false) {
        return Make(holder.gender, holder.costumes, animCategory, justIdle);
    }

    /// <summary>
    /// Returns null for a null npc. Unlike the other factories, it sets no default face parts,
    /// mannequin, background or ShuffleAnimList, so those names stay null. All appearance comes
    /// from npc.parts.
    /// </summary>
    public static AvatarDataHolder Make(NPCCostumeInfo npc)
    {
        AvatarDataHolder avatarDataHolder = null;
        if (npc != null)
        {
            avatarDataHolder = new AvatarDataHolder();

            avatarDataHolder.Gender = npc.gender.ToString();
            // An empty or null skin tone leaves SkinTone null rather than storing an empty string.
            if (!npc.skinTone.IsNullOrEmpty())
            {
                avatarDataHolder.SkinTone = npc.skinTone;
            }
            avatarDataHolder.costumeInfo = new List<CostumeInfo>();
            // Each part is set before its palette, with the final flag true, unlike the default
            // face parts set elsewhere with false.
            for (int k = 0; k < npc.parts.Count; k++)
            {
                NPCCostumePrototype part = npc.parts[k];
                avatarDataHolder.avatarComposeInfo.SetPart(part.partType, part.partName, part.assetName, true);
                avatarDataHolder.avatarComposeInfo.SetPalette(part.partType, part.partName, part.p);
            }

            // A supplied animation name is used as-is; only when it is null is one picked from the
            // "stand" category for the NPC's gender.
            if (npc.anim != null)
            {
                avatarDataHolder.IdleAnimationName = npc.anim;
            }
            else
            {
                avatarDataHolder.IdleAnimationName = Def.animDefinition.GetRandomAnimName(
                (Gender)Enum.Parse(typeof(Gender), avatarDataHolder.Gender), "stand");
            }
           
            avatarDataHolder.shaderName = "ss_default";
        }
        return avatarDataHolder;
    }

    /// <summary>
    /// No null check on capture, and no background name is set, so BackgroundAssetName stays null
    /// for holders built here.
    /// </summary>
    public static AvatarDataHolder Make(CAvatarCapture capture, string animCategory = "stand", bool justIdle = false)
    {
        AvatarDataHolder avatarDataHolder = null;
        avatarDataHolder = new AvatarDataHolder();

        avatarDataHolder.Gender = capture.gender.ToString();
        avatarDataHolder.costumeInfo = capture.costumes;
        avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "eyeball", capture.gender + "_fdef", false);
        avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "eyebrow", capture.gender + "_fdef", false);
        avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "eyelid", capture.gender + "_fdef", false);
        avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "nose", capture.gender + "_fdef", false);
        avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "lip", capture.gender + "_fdef", false);
        avatarDataHolder.MannequinAssetName = avatarDataHolder.Gender + "_empty";
        avatarDataHolder.IdleAnimationName = Def.animDefinition.GetRandomAnimName(
            (Gender)Enum.Parse(typeof(Gender), avatarDataHolder.Gender), animCategory);
        avatarDataHolder.shaderName = "ss_default";
        if (justIdle)
        {
            avatarDataHolder.ShuffleAnimList = new List<string>() { avatarDataHolder.IdleAnimationName };
        }
        return avatarDataHolder;
    }

    /// <summary>
    /// First loads every costume of one entry from initDressSet for this gender, then adds the
    /// first matching face and the first matching skin color from initSelectDresses. It always sets
    /// ShuffleAnimList but leaves BackgroundAssetName null.
    /// </summary>
    public static AvatarDataHolder GetDefaultData(Gender gender, string animCategory = "stand")
    {
        AvatarDataHolder avatarDataHolder = new AvatarDataHolder();

        avatarDataHolder.Gender = gender.ToString();
        List<CostumeInfo> list = new List<CostumeInfo>();
        List<string> random = Def.costumeDefinition.initDressSet[gender].GetRandom();
        for (int i = 0; i < random.Count; i++)
        {
            // Ids missing from the costume table and costumes of the other gender are skipped
            // silently; each kept id is loaded as the text asset "<id>.txt" and deserialized into
            // a CostumeInfo.
            if (Def.costumeDefinition.costumes.ContainsKey(random[i]))
            {
                CostumePrototype costumePrototype = Def.costumeDefinition.costumes[random[i]];
                if (costumePrototype.gender == gender)
                {
                    TextAsset assetNow = MonoSingleton<CachedAsset>.instance.GetAssetNow<TextAsset>(AssetWhere.AssetBundle, random[i] + ".txt", true);
                    list.Add(JsonMapper.Deserialize<CostumeInfo>(assetNow.text));
                }
            }
        }
        bool faceFound = false;
        bool skinColorFound = false;
        // Every id in initSelectDresses must be a key of costumes, because the lookups below are
        // not guarded as the one above is.
        for (int j = 0; j < Def.costumeDefinition.initSelectDresses.Count; j++)
        {
            string costumeId = Def.costumeDefinition.initSelectDresses[j];
            if (!faceFound)
            {
                if (Def.costumeDefinition.costumes[costumeId].type == "face")
                {
                    CostumePrototype costumePrototype = Def.costumeDefinition.costumes[costumeId];
                    if (costumePrototype.gender == gender)
                    {
                        TextAsset assetNow = MonoSingleton<CachedAsset>.instance.GetAssetNow<TextAsset>(AssetWhere.AssetBundle, costumeId + ".txt", true);
                        list.Add(JsonMapper.Deserialize<CostumeInfo>(assetNow.text));
                        faceFound = true;
                    }
                }
            }
            if (!skinColorFound)
            {
                if (Def.costumeDefinition.costumes[costumeId].type == "skinColor")
                {
                    CostumePrototype costumePrototype = Def.costumeDefinition.costumes[costumeId];
                    if (costumePrototype.gender == gender)
                    {
                        TextAsset assetNow = MonoSingleton<CachedAsset>.instance.GetAssetNow<TextAsset>(AssetWhere.AssetBundle, costumeId + ".txt", true);
                        list.Add(JsonMapper.Deserialize<CostumeInfo>(assetNow.text));
                        skinColorFound = true;
                    }
                }
            }
            // Stops once both are found. With entries [face of other gender, skin color, face],
            // the skin color is added at the second entry and the face at the third, and the loop
            // ends there.
            if (faceFound && skinColorFound)
            {
                break;
            }
        }

        avatarDataHolder.costumeInfo = list;
        avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "eyeball", gender + "_fdef", false);
        avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "eyebrow", gender + "_fdef", false);
        avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "eyelid", gender + "_fdef", false);
        avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "nose", gender + "_fdef", false);
        avatarDataHolder.avatarComposeInfo.SetPart(PartType.Face, "lip", gender + "_fdef", false);
        avatarDataHolder.MannequinAssetName = avatarDataHolder.Gender + "_empty";
        avatarDataHolder.IdleAnimationName = Def.animDefinition.GetRandomAnimName(
            (Gender)Enum.Parse(typeof(Gender), avatarDataHolder.Gender), animCategory);
        avatarDataHolder.shaderName = "ss_default";
        avatarDataHolder.ShuffleAnimList = new List<string>() { avatarDataHolder.IdleAnimationName };
        return avatarDataHolder;
    }

    public bool HaveSameParts(AvatarDataHolder other)
    {
        return false;
    }

    public bool HaveSameDresses(AvatarDataHolder other)
    {
        return false;
    }

    /// <summary>
    /// Position matters: consumers index this list, with the mannequin at 0, shader at 1,
    /// background at 2 and idle animation at 3. Names can be null for holders made from an NPC or a
    /// capture.
    /// </summary>
    public List<AssetLoadingInfo> GetDefaultAssetNames()
    {
        return new List<AssetLoadingInfo>()
        {
            new AssetLoadingInfo(AssetWhere.AssetBundle, MannequinAssetName, typeof(GameObject)),  //0
            new AssetLoadingInfo(AssetWhere.AssetBundle, shaderName, typeof(TextAsset)),            //1
            new AssetLoadingInfo(AssetWhere.AssetBundle, BackgroundAssetName, typeof(GameObject)),  //2
            new AssetLoadingInfo(AssetWhere.AssetBundle, IdleAnimationName, typeof(AnimationClipHolder)),
        };
    }
    /// <summary>
    /// Same first three entries and order as GetDefaultAssetNames, without the idle animation clip.
    /// </summary>
    public List<AssetLoadingInfo> GetNeedToPlayAssetNames()
    {
        return new List<AssetLoadingInfo>()
        {
            new AssetLoadingInfo(AssetWhere.AssetBundle, MannequinAssetName, typeof(GameObject)),  //0
            new AssetLoadingInfo(AssetWhere.AssetBundle, shaderName, typeof(TextAsset)),            //1
            new AssetLoadingInfo(AssetWhere.AssetBundle, BackgroundAssetName, typeof(GameObject)),  //2
        };
    }
}
