/*
 * Lets the player dress the game avatar for one audition and enter it. Init must run before
 * loading, since InitLazyLoadOnAppear uses curAuditionInfo and adId to set the fashion-show stage
 * that the conditions sub-panel checks. OnClickOK validates the outfit, reduces durability, sends
 * AuditionEnter and, on response, opens AuditionPlayPanel with five rival avatars. Leaving asks
 * for confirmation and, once gone, unsets the stage and strips the avatar's costume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Packet;

public class AuditionMyBagPanel : MyBagPanel {
	public FashionShowConditionSubPanel fashionShowConditionSubPanel;
	
	[SerializeField] private Text _conceptText;
	[SerializeField] private Button _startBtn;

	private AuditionPrototype curAuditionInfo;
	public List<string> alreadyWearCostumes;
	public string adId;

    protected override void Awake() {
		base.Awake();
        // PlayNormalBtnTouchSound is taken off the start button; OnClickOK plays the ChangeScene
        // sound itself.
        _startBtn.onClick.RemoveListener(PlayNormalBtnTouchSound);
    }

    public override bool IsLogicalSubPanel() {
		return true;
	}

	public override bool OnHardwareBack(Action action = null) {
        // With dye mode open and no action passed, back only leaves dye mode, resetting the dye
        // and the item list. Either way true is returned, so the base back runs only after
        // confirmation.
        if(action == null && _DyeObjs != null && _DyeObjs.activeInHierarchy) {
            OnClickDyeReset();
            DyeModeChange(false);
            RefreshItemList(true);
            return true;
        }

        UI.ShowMessageBoxST("ConfirmExitAuditionMyBag", () => {
            base.OnHardwareBack(action);
		}, true); 
		return true;
	}

    protected override void OnDisappearFinish() {
        base.OnDisappearFinish();
        FashionShowConditionSubPanel.UnsetStage();
        AvatarManager.GameAvatar.ResetCostumeKeepFaceAndSkinColor();
	}

	protected override void OnUncoverFinish(bool fromOpaqueFullScreen) {
		base.OnUncoverFinish(fromOpaqueFullScreen);
	}

	public void Init(string adId) {
		base.Init(AvatarManager.GameAvatar);
		gameDataProvider = new GameDataProvider(Avatar.GetCostumeList());
		gameDataProvider.LoadHavingItems();
		this.adId = adId;
		curAuditionInfo = Def.auditionDefinition.GetAuditionInfo(adId);
		// Read for the current character's id, so a character switch has to finish before Init, as
		// AuditionMainPanel does; these ids then block costumes in OnClickOK.
		alreadyWearCostumes = GameData.Account.auditionInfo.GetMyAuditionAlreadyWearCostumeList(GameData.Character.id);
	}

	private void LoadCurrentContestInfo() {
		_conceptText.text = ST.GetContestTitle(Def.auditionDefinition.GetCurrentAuditionInfo(Gender.w).tc[0]);
	}

	protected override IEnumerator InitLazyLoad(bool appearing) {
		// With VolatilityMode false, OnClickOK reduces costume durability before entering.
		VolatilityMode = false;

		yield return base.InitLazyLoad(appearing);
	}
	
	protected override IEnumerator InitLazyLoadOnAppear() {
		yield return base.InitLazyLoadOnAppear();

		yield return Avatar.Apply(false);

		TasteCatchStagePrototype stageProto = Def.tasteCatchDefinition.tasteCatchs[curAuditionInfo.tc[0]];
		FashionShowConditionSubPanel.SetStage(ST.Get("audition"), stageProto, null, Def.auditionDefinition.GetAuditionInfo(adId));
	}

	protected override IEnumerator OnLazyLoadDone() {
		yield return base.OnLazyLoadDone();

		LoadCurrentContestInfo();

		fashionShowConditionSubPanel.Init(_singleAvatarContext.GetAvatar());
	}

	/// <summary>
	/// Checks run in order: already-worn costumes, taste-catch conditions, required parts, then
	/// durability, so a failed check returns before any durability is used.
	/// </summary>
	public void OnClickOK() {
		List<CostumeInfo> curCostumes = Avatar.GetCostumeList();
		for(int a = 0; a < curCostumes.Count; a++) {
			if(alreadyWearCostumes.Contains(curCostumes[a].di)) {
				UI.ShowMessageBoxST("AlreadyWearCostumeExist_Audition");
				return;
			}
		}
		if(!fashionShowConditionSubPanel.CheckTasteCatchConditions()) {
			return;
		}

		if(!EnsureRequiredPartForFashionShow(true)) {
			return;
		}

		List<CostumeInfo> _curCostumes = Avatar.GetCostumeList();

		if(!VolatilityMode) {
			if(!GameData.Character.ReduceCurCostumeDurability(_curCostumes)) {
				return;
			}
		}

		UI.BlockInput();

		// The full id list is sent as the entry; the list without face and skin color is what gets
		// recorded as already worn, so those two types never block a later entry.
		List<string> participatingCostumeIds = GetParticipatingCostumeIds(_curCostumes);
        List<string> costumeIdNotIncludeBeautyItems = GetParticipatingCostumeIdNotIncludeBeutyItems(_curCostumes);
		new AuditionEnter(adId, participatingCostumeIds, costumeIdNotIncludeBeautyItems).Send((r) => {
			UI.UnblockInput();
            GameData.Account.auditionInfo.UpdateAuditionAlreadyWearCostumes(costumeIdNotIncludeBeautyItems);

            List<AvatarDataHolder> otherUserAvatarDataHolders = new List<AvatarDataHolder>();
			// Exactly five rivals are built: index i uses the server's i-th costume list when
			// there is one, with the player's gender, else an NPC outfit from "<tc[0]>_0<i>.txt",
			// e.g. i = 3 gives "_03". Insert(0) reverses the order, so index 4 ends first.
			for(int i = 0; i < 5; ++i) {

				AvatarDataHolder infoHolder;
				if(r.otherCostumesList.Count > i) {
					List<CostumeInfo> otherCostume = new List<CostumeInfo>();
					for(int j = 0; j < r.otherCostumesList[i].Count; j++) {
						CostumeInfo info = new CostumeInfo();
						info.di = r.otherCostumesList[i][j];
						otherCostume.Add(info);
					}
					infoHolder = AvatarDataHolder.Make(GameData.Character.gender, otherCostume, "stand", false);
				} else {
					TextAsset npcCostumeInfo_text = MonoSingleton<CachedAsset>.instance.GetAssetNow<TextAsset>(AssetWhere.AssetBundle, string.Format("{0}_0{1}.txt", curAuditionInfo.tc[0], i), true);
					NPCCostumeInfo npcInfo = JsonMapper.Deserialize<NPCCostumeInfo>(npcCostumeInfo_text.text);
					infoHolder = AvatarDataHolder.Make(npcInfo);
				}
				otherUserAvatarDataHolders.Insert(0, infoHolder);
			}

			UI.Appear<AuditionPlayPanel>((p) => {
				p.Init(curCostumes.Clone(), adId, otherUserAvatarDataHolders);
			}, null, null, true);
		}, (errCode, errStr) => {
			UI.UnblockInput();
			return false;
        });

		// The sound plays as soon as the request is sent, not on its response.
		SoundManager.PlayOneShot("ChangeScene");
	}

    private List<string> GetParticipatingCostumeIdNotIncludeBeutyItems(List<CostumeInfo> costumes) {
        List<string> participatingCostumeIds = new List<string>();
        for(int a = 0; a < costumes.Count; a++) {
            if(costumes[a].type != "face" && costumes[a].type != "skinColor") {
                participatingCostumeIds.Add(costumes[a].di);
            }
        }

        return participatingCostumeIds;
    }

    private List<string> GetParticipatingCostumeIds(List<CostumeInfo> costumes) {
        List<string> participatingCostumeIds = new List<string>();
        for(int a = 0; a < costumes.Count; a++) {
            participatingCostumeIds.Add(costumes[a].di);
        }

        return participatingCostumeIds;
    }
}
