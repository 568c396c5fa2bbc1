/*
 * Runs the dressing panel for one single-mode stage, built on MyBagPanel. Init stores the stage
 * and its chapter, npc and stage indices and gives the panel a data provider built from the
 * avatar's costumes. The lazy-load coroutines then apply the avatar, hand the stage to the
 * condition sub-panel and fill the concept, energy and title texts. OnClickOK runs its checks,
 * saves the worn costume ids and sends the stage-enter packet; the reply opens the battle, show or
 * showcase panel for the stage mode. Scoring helpers turn the current outfit into a fan count and
 * a star count, and the dye tutorial coroutines swap the avatar into a loaded NPC outfit and back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FashionShowMyBagPanel : MyBagPanel {
	public FashionShowConditionSubPanel fashionShowConditionSubPanel;
	[SerializeField] Text _conceptText;
	[SerializeField] Text _needEnergyText;
	[SerializeField] Button _startBtn;
	[SerializeField] Text _mainTitleText;
	[SerializeField] GameObject _helpRecommendItemObj;

	public int chapterIdx;
	public int npcIdx;
	public int stageNum;

	public SingleModeStagePrototype stage;

	protected override void Awake() {
		base.Awake();
		// The start button's generic touch sound is removed; OnClickOK plays its own "ChangeScene"
		// sound after sending the packet.
		_startBtn.onClick.RemoveListener(PlayNormalBtnTouchSound);
	}

	/// <summary>
	/// Back presses are handled in order: the help overlay closes first, then dye mode is reset and
	/// left, and only then is an exit confirmation shown. Every path returns true, so the panel
	/// closes only through the OK callback, which calls the base back with the original action.
	/// </summary>
	public override bool OnHardwareBack(Action action = null) {
		// The overlay and dye shortcuts apply only when no action was passed in.
		if(action == null && _helpRecommendItemObj != null && _helpRecommendItemObj.activeInHierarchy) {
			_helpRecommendItemObj.SetActive(false);
			return true;
		}

		if(action == null && _DyeObjs != null && _DyeObjs.activeInHierarchy) {
			OnClickDyeReset();
			DyeModeChange(false);
			RefreshItemList(true);
			return true;
		}

		UI.ShowMessageBox(ST.Get("titleConfirmExitFashionShowMyBag"), string.Format(ST.Get("textConfirmExitFashionShowMyBag"), ST.Get("FashionShowMyBag_Title_" + stage.mode)),
			ST.Get("buttonOK"), () => base.OnHardwareBack(action), ST.Get("buttonCancel"), null);
		return true;
	}

	protected override void OnDisappearFinish() {
		base.OnDisappearFinish();

		// UnsetStage is a static call, so the condition sub-panel's stage is cleared for every
		// user of that class, not just this panel's instance.
		FashionShowConditionSubPanel.UnsetStage();
		AvatarManager.GameAvatar.ResetCostumeKeepFaceAndSkinColor();
	}

	protected override void OnUncoverFinish(bool fromOpaqueFullScreen) {
		base.OnUncoverFinish(fromOpaqueFullScreen);
	}

	public override bool IsLogicalSubPanel() {
		return true;
	}

	/// <summary>
	/// Call this before the panel appears, because OnAppearFinish, the lazy loads and every check
	/// read stage and the three indices.
	/// </summary>
	public void Init(SingleModeStagePrototype stage, int chpaterIdx, int npcIdx, int stageNum) {
		base.Init(AvatarManager.GameAvatar);

		this.gameDataProvider = new GameDataProvider(Avatar.GetCostumeList());	// 최초, 인벤의 코스튬 복사
		gameDataProvider.LoadHavingItems();

		this.stage = stage;
		this.chapterIdx = chpaterIdx;
		this.npcIdx = npcIdx;
		this.stageNum = stageNum;
	}

	protected override void OnAppearFinish() {
		base.OnAppearFinish();

		// The help shows only if the stage has recommended items, the stored score for this stage
		// is below 3, and no tutorial is running.
		bool showHelpRecommendItem = !this.stage.recommendItems.IsNullOrEmpty()
			&& GameData.Character.GetSingleModeGetScore(chapterIdx, npcIdx, this.stageNum) < 3
			&& TutorialManager.Instance.CurrentRunningTutorial == null;
		if(showHelpRecommendItem) {
			foreach(var context in UI.GetAllPanelContextsInStack()) {
				if(context is FashionShowMyBagPanel && context != this) {
					showHelpRecommendItem = false;		// 창 중복으로 띄울 때
				}
			}
		}

		_helpRecommendItemObj.SetActive(showHelpRecommendItem);
	}

	void LoadCurrentContestInfo() {
		// Only the first taste-catch entry, tc[0], is used here and in every scoring helper below.
		this._conceptText.text = ST.GetTasteCatchTitle(stage.fs.tc[0]);
		// Energy is shown as a negative cost, for example "- 5" when energyCostSingleMode is 5.
		this._needEnergyText.text = string.Format("- {0}", Def.generalDefinition.energy.energyCostSingleMode);
		this._mainTitleText.text = ST.Get("FashionShowMyBag_Title_" + stage.mode);
	}

	protected override IEnumerator InitLazyLoad(bool appearing) {
		// Volatility is cleared before the base load; LoadDummyMyBag turns it back on when the
		// stage has a tutorial dress, and OnClickOK skips the durability loss while it is on.
		VolatilityMode = false;
		yield return base.InitLazyLoad(appearing);
	}

	protected override IEnumerator InitLazyLoadOnAppear() {
		yield return base.InitLazyLoadOnAppear();

		// The avatar is applied before the stage is handed to the condition sub-panel.
		yield return Avatar.Apply();

		TasteCatchStagePrototype stageProto = Def.tasteCatchDefinition.tasteCatchs[stage.fs.tc[0]];
		FashionShowConditionSubPanel.SetStage(ST.Get("fashionShow"), stageProto, stage, null);
	}

	protected override IEnumerator OnLazyLoadDone() {
		yield return base.OnLazyLoadDone();

		LoadCurrentContestInfo();

		fashionShowConditionSubPanel.Init(this._singleAvatarContext.GetAvatar());
	}

	/// <summary>
	/// When the tutorial definition has a starting dress for this stage's key, the real provider is
	/// replaced by a dummy one. The avatar is then dressed from it and the categories are
	/// refreshed. If there is no such dress, the coroutine just yields once.
	/// </summary>
	public override IEnumerator LoadDummyMyBag() {
		CTutorialDefinition.StageInitDressPrototype stageInitDef;
		if(Def.tutorialDefinition.stageInitDress.TryGetValue(CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum).ToString(), out stageInitDef)) {
			VolatilityMode = true;
			var dummyGameDataProvider = new DummyGameDataProvider();
			dummyGameDataProvider.Make(stageInitDef);
			gameDataProvider = dummyGameDataProvider;

			LayeredAvatar avatar = base._singleAvatarContext.GetAvatar();
			avatar.ResetCostume();
			foreach(CostumeInfo costume in gameDataProvider.Costumes) {
				avatar.SetCostume(costume.di, costume, false);
			}
			var ar = avatar.Apply();

			RefreshCategory();

			// The category UI is refreshed while the avatar apply is still running, and the loop
			// below waits for it to finish.
			OnClickCategory(initCategoryIndexForTutorial, false);

			while(!ar.isDone) {
				yield return 0;
			}
		}

		yield return 0;
	}

	/// <summary>
	/// Adds up to three extra categories, each only when it has data: "hope" for desire items,
	/// "recommend", and "prev" for costumes saved by OnClickOK. Each one is marked selected when
	/// its key equals selectedCategory.
	/// </summary>
	protected override void RegisterFirstCategoryHook() {
		if(!this.stage.desireItems.IsNullOrEmpty()) {
			items_category.Add(new CategoryListItemContext.DataPrototype("hope", false, "hope" == selectedCategory, GameData.Character.gender));
		}
		if(!this.stage.recommendItems.IsNullOrEmpty()) {
			items_category.Add(new CategoryListItemContext.DataPrototype("recommend", false, "recommend" == selectedCategory, GameData.Character.gender));
		}

		if(TutorialManager.Instance.CurrentRunningTutorial == null) {	// 튜토리얼 중에는 안 나오게
			var prevSelectedColthes = UserPrefs.GetSingleModeStagePrevCostumes(chapterIdx, npcIdx, stageNum);
			if(!prevSelectedColthes.IsNullOrEmpty()) {
				items_category.Add(new CategoryListItemContext.DataPrototype("prev", false, "prev" == selectedCategory, GameData.Character.gender));
			}
		}
	}

	/// <summary>
	/// Maps a costume score to a fan count with an arctangent curve centred on the last base_score.
	/// The offset divided by the matching score_range goes through atan and then /(π/2), giving a
	/// value in (-1, 1). A positive value is multiplied by hscore_multi, and the result is mapped
	/// to rate=(t+1)/2. Example: a score equal to the last base_score gives 0, so rate 0.5 and half
	/// of mov_fan. An offset equal to score_range gives 0.5; with hscore_multi 1 the rate is 0.75,
	/// so a mov_fan of 100 gives 75.
	/// </summary>
	int GetFanMoveCnt(int totalScore) {
		int baseScore = totalScore - stage.fs.base_score[stage.fs.base_score.Count - 1];

		float tanInverse = Mathf.Atan((float)baseScore / stage.fs.score_range[stage.fs.base_score.Count - 1]) / (Mathf.PI / 2f);
		if(tanInverse > 0) {
			tanInverse = tanInverse * stage.fs.hscore_multi;
		}

		float rate = (tanInverse + 1f) / 2f;

		return Mathf.RoundToInt(stage.fs.mov_fan * rate);
	}

	/// <summary>
	/// Scores the current outfit against the first taste catch, including the desire items and its
	/// bad concepts. The score is rounded and turned into a fan count, and the outfit counts as
	/// perfect when that fan count earns at least 3 stars.
	/// </summary>
	public bool IsPerfectCostumes() {
		var tcs = Def.tasteCatchDefinition.tasteCatchs[stage.fs.tc[0]];
		float score = Def.costumeDefinition.CalcCostumeScore(tcs, _singleAvatarContext.GetAvatar().GetCostumeList(), stage.fs, true, stage.desireItems, tcs.badConcepts);
		return stage.GetRewardStarCntByScore(GetFanMoveCnt(Mathf.RoundToInt(score))) >= 3;
	}

	/// <summary>
	/// Returns false with no avatar, and true when the stage lists no desire items.
	/// </summary>
	public bool IsDressAllDesireItems() {
		LayeredAvatar avatar = _singleAvatarContext.GetAvatar();
		if(avatar == null) {
			return false;
		}

		for(int i=0;i<this.stage.desireItems.Count;i++) {
			if(!avatar.HasCostume(this.stage.desireItems[i])) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// idx selects an entry in the first taste catch's bonusScore list; its condition is checked
	/// against the avatar's current costumes.
	/// </summary>
	public bool IsSatisfiedFashionShowCondition(int idx) {
		var tcs = Def.tasteCatchDefinition.tasteCatchs[stage.fs.tc[0]];
		var cond = Def.tasteCatchDefinition.conditions[tcs.bonusScore[idx].cond];

		LayeredAvatar avatar = _singleAvatarContext.GetAvatar();
		return Def.costumeDefinition.IsConditionSatisfied(avatar.GetCostumeList(), cond);
	}

	/// <summary>
	/// A stage counts as a chapter's last when npcIdx equals the chapter's npcCnt and stageNum is
	/// 4.
	/// </summary>
	bool IsLastStageInChapter() {
		return this.npcIdx == Def.singleModeDefinition.chapters[this.chapterIdx].npcCnt
			&& this.stageNum == 4;
	}

	/// <summary>
	/// Matches each desire id against the di of the costumes the avatar is wearing. It stops at the
	/// first missing item and shows a message whose OK switches the list to the "hope" category.
	/// </summary>
	bool EnsureRequiredDesireItems() {
		for(int i=0;i<this.stage.desireItems.Count;i++) {
			String diId = this.stage.desireItems[i];
			var costumeList = Avatar.GetCostumeList();
			bool exits = false;
			for(int j=0;j<costumeList.Count;j++) {
				var cinfo = costumeList[j];
				if(cinfo.di == diId) {
					exits = true;
					break;
				}
			}

			if(!exits) {
				UI.ShowMessageBox(ST.Get("titleNoExistRequiredDesireItems"), ST.Get("textNoExistRequiredDesireItems"), ST.Get("buttonOK"),
					()=>this.RefreshUI("hope", null, true), null, null);
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Checks run in order: energy, required parts, then desire items on a chapter's last stage.
	/// Any failure returns before durability, saved costumes or the packet are touched.
	/// </summary>
	public void OnClickOK() {
		if(!GameData.EnsureAssetEnough(RewardType.energy, Def.generalDefinition.energy.energyCostSingleMode)) {
			return;
		}
		if(!EnsureRequiredPartForFashionShow()) {
			return;
		}
		if(IsLastStageInChapter()) {
			if(!EnsureRequiredDesireItems()) {
				return;
			}
		}

		List<CostumeInfo> costumes = this.Avatar.GetCostumeList();
		if(!VolatilityMode) {
			if(!GameData.Character.ReduceCurCostumeDurability(costumes)) {
				return;
			}
		}

		var participatingCostumeIds = GetParticipatingCostumeIds(costumes);
		// The ids are saved before sending, so the "prev" category can offer them next time even
		// if the request fails.
		UserPrefs.SetSingleModeStagePrevCostumes(chapterIdx, npcIdx, stageNum, participatingCostumeIds);

		// Input stays blocked until the success or error callback runs.
		UI.BlockInput();
		new Packet.SingleModeStageEnter(this.chapterIdx, this.npcIdx, this.stageNum, participatingCostumeIds).Send(
			(Packet.SingleModeStageEnter.ReceiveData r) => {
				UI.UnblockInput();

				switch(this.stage.mode) {
					case SingleModeStagePrototype.SingleModeType.bt:
						// Each result panel gets its own clone of the costume list.
						UI.Appear<SingleFashionBattlePanel>((SingleFashionBattlePanel p) => p.Init(this.stage, costumes.Clone<CostumeInfo>(), this.chapterIdx, this.npcIdx, this.stageNum));
						break;
					case SingleModeStagePrototype.SingleModeType.sh:
						UI.Appear<SingleFashionShowPanel>((SingleFashionShowPanel p) => p.Init(this.stage, costumes.Clone<CostumeInfo>(), this.chapterIdx, this.npcIdx, this.stageNum));
						break;
					case SingleModeStagePrototype.SingleModeType.sc:
						UI.Appear<SingleShowCasePanel>((SingleShowCasePanel p) => p.Init(this.stage, costumes.Clone<CostumeInfo>(), this.chapterIdx, this.npcIdx, this.stageNum));
						break;
				}
			}, (ErrorCode errCode, string errStr) => {
				UI.UnblockInput();

				return false;
			}
		);
		// The sound plays right after the request is sent, without waiting for the reply.
		SoundManager.PlayOneShot("ChangeScene");
	}

	/// <summary>
	/// Returns one di per costume in list order, with duplicates kept.
	/// </summary>
	List<string> GetParticipatingCostumeIds(List<CostumeInfo> costumes) {
		var diIds = new List<string>();
		for(int i=0;i<costumes.Count;i++) {
			diIds.Add(costumes[i].di);
		}

		return diIds;
	}

	/// <summary>
	/// Phase 0 hides the background and every child Graphic, saves the camera's horizontal offset
	/// and zeroes it; later phases keep that state. The rotation speed is read before phase 0
	/// changes it and is restored at the end. Under a full curtain the avatar is rebuilt part by
	/// part, with palettes, from the JSON asset "dye_tuto_{phase}". The curtain is then run through
	/// Util.RollUp and disabled.
	/// </summary>
	public IEnumerator ShowDyeTutoAvatar(int phase) {
		var rotationSpeed = this.targetCamera.rotationSpeedInThreshold;
		if(phase == 0) {
			PanelContext._bg.SetActive(false);
			foreach(var graphic in this.GetComponentsInChildren<Graphic>()) {
				graphic.enabled = false;
			}

			this.prevOffsetH = this.targetCamera.targetHOffset;
			this.targetCamera.targetHOffset = 0.0f;
			this.targetCamera.rotationSpeedInThreshold = 10f;
		}

		TutorialManager.Instance.EnableCurtain(1.0f);

		var avatar = this._singleAvatarContext.GetAvatar();
		avatar.CI.ResetAll();

		var ta = ABManager.LoadAsset(string.Format("dye_tuto_{0}", phase), typeof(TextAsset)) as TextAsset;
		var npc = JsonMapper.Deserialize<NPCCostumeInfo>(ta.text);
		for(int i=0;i<npc.parts.Count;i++) {
			var part = npc.parts[i];
			avatar.SetPart(part.partType, part.partName, part.assetName);
			avatar.SetPalette(part.partType, part.partName, part.p);
		}

		yield return avatar.Apply();

		yield return Util.RollUp(this, 0.5f, 1.0f, 0f, (v)=>TutorialManager.Instance.EnableCurtain(v));

		TutorialManager.Instance.DisableCurtain();
		targetCamera.rotationSpeedInThreshold = rotationSpeed;
	}

	/// <summary>
	/// Restores prevOffsetH, which only phase 0 of ShowDyeTutoAvatar saves, so that call must come
	/// first. The costumes are rebuilt from _curAvatarCostumeInfos under the keys "default_0",
	/// "default_1" and so on.
	/// </summary>
	public IEnumerator HideDyeTutoAvatar() {
		PanelContext._bg.SetActive(true);
		foreach(var graphic in this.GetComponentsInChildren<Graphic>()) {
			graphic.enabled = true;
		}
		this.targetCamera.targetHOffset = this.prevOffsetH;

		var rotationSpeed = this.targetCamera.rotationSpeedInThreshold;
		this.targetCamera.rotationSpeedInThreshold = 10f;

		TutorialManager.Instance.EnableCurtain(1.0f);

		var avatar = this._singleAvatarContext.GetAvatar();
		avatar.CI.ResetAll();
		avatar.ResetCostume();

		for(int i=0;i<this._curAvatarCostumeInfos.Count;i++) {
			avatar.SetCostume("default_" + i, this._curAvatarCostumeInfos[i], false);
		}

		yield return avatar.Apply();

		yield return Util.RollUp(this, 0.5f, 1.0f, 0f, (v)=>TutorialManager.Instance.EnableCurtain(v));

		TutorialManager.Instance.DisableCurtain();
		targetCamera.rotationSpeedInThreshold = rotationSpeed;
	}
}
