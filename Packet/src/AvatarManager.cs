/*
 * Owns the player's avatar instances: one main avatar per gender, one game avatar, and whichever
 * was last handed out as current. The static getters choose the main avatar by the character's
 * gender, switch on root motion and record the choice as current. GetAvatar instantiates an empty
 * gendered prefab, fills it from an AvatarDataHolder and completes an AsyncRequest once Apply
 * finishes; MakeGameAvatar uses it to rebuild the game avatar from the main avatar's kept
 * costumes. Unspawn hides the kept avatars instead of destroying them unless forced.
 */
using System.Collections.Generic;
using UnityEngine;

public class AvatarManager : MonoSingleton<AvatarManager>
{
	LayeredAvatar w_mainAvatar;
	LayeredAvatar m_mainAvatar;
	LayeredAvatar gameAvatar;
	LayeredAvatar currentAppliedAvatar;

    GameObject w_empty;
    GameObject m_empty;

    /// <summary>
    /// Reading this property has a side effect: it changes CurrentAppliedAvatar.
    /// </summary>
    public static LayeredAvatar MainAvatar
    {
        get
        {
            LayeredAvatar ret = GameData.Character.gender == Gender.w ? instance.w_mainAvatar : instance.m_mainAvatar;
            CurrentAppliedAvatar = ret;
            ret.ApplyRootMotion = true;
            return ret;
        }
    }

    public static LayeredAvatar GameAvatar
    {
        get
        {
            CurrentAppliedAvatar = instance.gameAvatar;
            instance.gameAvatar.ApplyRootMotion = true;
            return instance.gameAvatar;
        }
    }

    private GameObject GetEmptyPrefab(Gender gender)
    {
        switch (gender)
        {
            case Gender.w:
                // Each gender's prefab is loaded once and cached; any other gender returns null.
                return instance.w_empty ?? (instance.w_empty = ABManager.LoadAsset("w_empty") as GameObject);
            case Gender.m:
                return instance.m_empty ?? (instance.m_empty = ABManager.LoadAsset("m_empty") as GameObject);
        }

        return null;
    }

	public static LayeredAvatar CurrentAppliedAvatar
	{
		get { MonoSingleton<AvatarManager>.instance.currentAppliedAvatar.ApplyRootMotion = true; return MonoSingleton<AvatarManager>.instance.currentAppliedAvatar; }
        set { MonoSingleton<AvatarManager>.instance.currentAppliedAvatar = value; }
    }

	public static LayeredAvatar GetGameAvatarButSameCostumeMainAvatar()
	{

		// If the game avatar is already current it is returned as is, and the main avatar's
		// costumes are not copied.
		if (instance.currentAppliedAvatar == instance.gameAvatar)
			return instance.gameAvatar;

		LayeredAvatar avatar = GameData.Character.gender == Gender.w ? instance.w_mainAvatar : instance.m_mainAvatar;
		LayeredAvatar ret = instance.gameAvatar;
		
		// Costumes are set under default_0, default_1, … keys, and IsNeedToReload marks the game
		// avatar to reload with them.
		ret.ResetCostume();
		for (int i = 0; i < avatar.GetCostumeList().Count; i++)
		{
			ret.SetCostume("default_" + i, avatar.GetCostumeList()[i], false);
		}

		CurrentAppliedAvatar = ret;
		ret.ApplyRootMotion = true;
		ret.IsNeedToReload = true;

		return ret;
	}

    public static LayeredAvatar GetMainAvatarNoChangeAppliedAvatar()
    {
        LayeredAvatar ret = GameData.Character.gender == Gender.w ? instance.w_mainAvatar : instance.m_mainAvatar;
        ret.ApplyRootMotion = true;
        return ret;
    }


	/// <summary>
	/// fromMain true copies face and skin colour from the main avatar to the game avatar; false
	/// copies them the other way.
	/// </summary>
	public static void KeepFaceAndSkinColorSameMainAndGameAvatar(bool fromMain)
	{
		LayeredAvatar avatar = GameData.Character.gender == Gender.w ? instance.w_mainAvatar : instance.m_mainAvatar;
		LayeredAvatar ga = instance.gameAvatar;

        LayeredAvatar source = fromMain ? avatar : ga;
        LayeredAvatar want = fromMain ? ga : avatar;
        
		CostumeInfo faceInfoFromSource = null;
		CostumeInfo colorInfoFromSource = null;

        // If a list holds several entries of one type, the last one wins.
        foreach (var cInfo in source.GetCostumeList())
        {
            if( cInfo.type == "face" )
            {
				faceInfoFromSource = cInfo;
            }
            else if( cInfo.type == "skinColor" )
            {
				colorInfoFromSource = cInfo;
            }
        }

        CostumeInfo faceInfoFromWant = null;
        CostumeInfo colorInfoFromWant = null;

		foreach (var cInfo in want.GetCostumeList())
        {
            if (cInfo.type == "face")
            {
				faceInfoFromWant = cInfo;
            }
            else if (cInfo.type == "skinColor")
            {
				colorInfoFromWant = cInfo;
            }
        }

	
        bool needToChange = false;

		if (faceInfoFromSource == null && faceInfoFromWant == null)
		{
		}
        else if (faceInfoFromSource == null && faceInfoFromWant != null ||
                 !faceInfoFromSource.SameCostumes(faceInfoFromWant))
		{
            // Source missing but target present removes the target's entry; otherwise a differing
            // source entry is set on the target under its di key.
            if (faceInfoFromSource == null) {
                want.RemoveCostume(faceInfoFromWant);
            }
            else {
                want.SetCostume(faceInfoFromSource.di, faceInfoFromSource);
            }
            needToChange = true;
		}

		if (colorInfoFromSource == null && colorInfoFromWant == null)
		{
		}
        else if (colorInfoFromSource == null && colorInfoFromWant != null ||
                 !colorInfoFromSource.SameCostumes(colorInfoFromWant))
		{
            if (colorInfoFromSource == null) {
                want.RemoveCostume(colorInfoFromWant);
            }
            else {
                want.SetCostume(colorInfoFromSource.di, colorInfoFromSource);
            }
			needToChange = true;
		}


        // Game-avatar changes are applied by rebuilding it; main-avatar changes go out in a
        // DressChange packet with the full costume list, and the main avatar is marked to reload.
        if (needToChange) {
            if (fromMain) {
                instance.MakeGameAvatar();
            }
            else {
                new Packet.DressChange(avatar.GetCostumeList()).Send();
                avatar.IsNeedToReload = true;
            }
        }
	}

    public void SetMainAvatar(Gender gender, LayeredAvatar avatar) {
        avatar.IsMainAvatar = true;
        if (gender == Gender.w)
        {
            w_mainAvatar = avatar;
        }
        else {
            m_mainAvatar = avatar;
        }
    }

	public AsyncRequest<bool> MakeGameAvatar() { 

		// The old game avatar is destroyed, not hidden.
		if(gameAvatar != null){
			Unspawn(gameAvatar, true);
		}
	
		// Starts from no costumes and adds only the main avatar's costumes for which
		// IsKeepAllAvatarCostume is true.
		AvatarDataHolder avatarInfo = AvatarDataHolder.Make(GameData.Character.gender, new List<CostumeInfo>());
		// 자기 자신잎 얼굴과 피부톤은 변경되지 않는다.
		LayeredAvatar avatar = GameData.Character.gender == Gender.w ? instance.w_mainAvatar : instance.m_mainAvatar;
		foreach(var cost in avatar.GetCostumeList())
		{
            if (cost.IsKeepAllAvatarCostume()) {
                avatarInfo.costumeInfo.Add(cost);
            }
		}
		AsyncRequest<bool> ar = new AsyncRequest<bool>();
		AsyncRequest<LayeredAvatar> avatarAr = GetAvatar(avatarInfo);
		avatarAr.RunIfAsyncRequestDone(MonoSingleton<GlobalSingleton>.instance,(LayeredAvatar a) => {
			gameAvatar = avatarAr.asset;
            // gameAvatar is assigned first, so this non-forced Unspawn hides and reparents it
            // instead of destroying it.
            Unspawn(gameAvatar, false);
            ar.Set(true, true);
        });
        return ar;
	}

    public AsyncRequest<LayeredAvatar> GetAvatar(AvatarDataHolder avatarInfo) {
        AsyncRequest<LayeredAvatar> ar = new AsyncRequest<LayeredAvatar>();
		// Each call instantiates a new avatar from the cached prefab.
		LayeredAvatar avatar = SpawnInner(avatarInfo.GetGender());
		AsyncRequest<bool> asap = null;
		if (!avatar.IsInit)
		{
			avatar.CI.Set(avatarInfo.AvatarComposeInfo);

			// With no skin tone, w gets white and any other gender normal.
			if (avatarInfo.SkinTone.IsNullOrEmpty())
			{
                if (avatar.gender == Gender.w) {
                    avatar.SetSkinTone("white");
                }
                else {
                    avatar.SetSkinTone("normal");
                }
			}
			else
			{
				avatar.SetSkinTone(avatarInfo.SkinTone);
			}
			avatar.ResetJiggleBones();
            avatar.ResetCostume();

			for (int i = 0; i < avatarInfo.costumeInfo.Count; i++)
			{
				avatar.SetCostume("default_" + i, avatarInfo.costumeInfo[i]);

			}

			asap = avatar.Apply();
		}

		avatar.IsInit = true;
		avatar.AvatarDataHolder = avatarInfo;
		// If no Apply ran, the request completes at once.
		if (asap != null)
		{
            asap.RunIfAsyncRequestDone(MonoSingleton<GlobalSingleton>.instance, (bool b) =>
				{
					ar.Set(true, avatar);
				});
		}
		else
		{
            ar.Set(true, avatar);
		}
        return ar;
    }

	private LayeredAvatar SpawnInner(Gender gender)
    {
        GameObject go = Instantiate(GetEmptyPrefab(gender));

        LayeredAvatar ret = go.GetComponent<LayeredAvatar>();

        ret.preventNaked = true;
        return ret;
    }

    public void Unspawn(LayeredAvatar avatar, bool force = false)
    {
        if (avatar == null)
        {
            return;
        }

        // Non-forced: the main and game avatars are deactivated and moved under UI.instance for
        // reuse; other avatars are destroyed.
        if (!force)
        {
            if (avatar == w_mainAvatar || avatar == m_mainAvatar || avatar == gameAvatar)
            {
                avatar.gameObject.SetActive(false);
                avatar.transform.SetParentNoPreservingLocalTransform(UI.instance.transform);
            }
            else
            {
                DestroyObject(avatar.gameObject);
            }

        }
        else
        {
            DestroyObject(avatar.gameObject);
		}

    }

    public override void Clear()
    {
        // Forced, so all three kept avatars are destroyed before the base cleanup.
        Unspawn(w_mainAvatar, true);
        Unspawn(m_mainAvatar, true);
        Unspawn(gameAvatar, true);

        base.Clear();
    }
	

	public static void RetainAvatar (LayeredAvatar avatar)
	{
	}
}
