/*
 * Sets up a single-mode fashion show with four random NPC models and the player, then hands
 * scoring and results to SingleFashionShowScoreContext and SingleModeStageOnStartHandler. Init
 * builds the avatar list, initializes the base context and the score context, and computes the
 * costume score. Last, it creates onStartHandler, whose fields back the stage properties.
 * GetFanMoveCnt turns a total score into a fan count clamped to 0 through 100.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class SingleFashionShowPanel : FashionShowContext {
	[SerializeField] private SingleFashionShowScoreContext scoreContext;
	[SerializeField] protected Text _labelNpcName;
	
	SingleModeStageOnStartHandler onStartHandler = null;
	
	SingleModeStagePrototype stage { get { return onStartHandler.stage; } }
	int chapterIdx { get { return onStartHandler.chapterIdx; } }
	int npcIdx { get { return onStartHandler.npcIdx; } }
	int stageNum { get { return onStartHandler.stageNum; } }
	List<CostumeInfo> selectedCostumeList { get { return onStartHandler.selectedCostumeList; } }

	public override bool IsLogicalSubPanel() {
		return true;
	}
	
	public override bool OnHardwareBack(System.Action action = null) {
		return true; // no radio 
	}
	
	public void Init(SingleModeStagePrototype stage, List<CostumeInfo> selectedCostumeList, int chapterIdx, int npcIdx, int stageNum) {
		List<AvatarDataHolder> avatarDataHolders = new List<AvatarDataHolder>();
		// Eight NPC variants; each pick is removed from the list, so the four models are distinct.
		List<int> tmpArr = new List<int>(){0,1,2,3,4,5,6,7};
		
		for(int i = 0; i < 4; ++i) {
			int tmpArrRandIdx = tmpArr.GetRandom();
			tmpArr.Remove(tmpArrRandIdx);
			
			// The literal 0 before the index gives suffixes such as _05 after the first
			// taste-catch key.
			string assetbundlePath = string.Format("{0}_0{1}.txt", stage.fs.tc[0], tmpArrRandIdx);
			
			TextAsset textAsset = MonoSingleton<CachedAsset>.instance.GetAssetNow<TextAsset>(AssetWhere.AssetBundle, assetbundlePath);
			
			NPCCostumeInfo npcCostume = JsonMapper.Deserialize<NPCCostumeInfo>(textAsset.text);
			
			AvatarDataHolder tmpHolder = AvatarDataHolder.Make(npcCostume);
			// Inserting at the front reverses the pick order; the player, added after the loop,
			// always ends up at index 4.
			avatarDataHolders.Insert(0, tmpHolder);
		}
		
		CCharacterCostumeHolder holder = new CCharacterCostumeHolder();
		holder.gender = GameData.Character.gender;
		holder.costumes = selectedCostumeList;
		avatarDataHolders.Add(AvatarDataHolder.Make(holder, "stand"));
		
		// Passes the taste-catch prototype looked up from the same first tc key.
		Init(stage.fs.tc[0], Def.tasteCatchDefinition.tasteCatchs[stage.fs.tc[0]], avatarDataHolders, stage.fs.photoTimeNote, stage.fs.photoTimeAni);
		
		// The score context receives the stage's clear condition.
		scoreContext.Init(stage.clear_cond, GetFanMoveCnt, () => Mathf.RoundToInt(photoTimeScore));
		
		Def.costumeDefinition.CalcCostumeScore(tc, selectedCostumeList, stage.fs, true, stage.GetDesireAndRecommendItems(), tc.badConcepts);
		
		// Created last; the stage properties read from this handler.
		onStartHandler = new SingleModeStageOnStartHandler(stage, chapterIdx, npcIdx, stageNum, selectedCostumeList,
														   tc, GetTotalScore, GetFanMoveCnt);
															
		
		_labelNpcName.text = ST.GetNpcName(stage.npc, CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum));
	}
	
	public void OnClickShowResult() {
		onStartHandler.OnClickShowResult(this);
	}
	
	// FashionShowContext 
	protected override int GetTotalScore() {
		return scoreContext.GetTotalScore();
	}
	
	protected override Vector3 GetPhotoTimeScoreAniTargetPos() {
		return scoreContext.GetPhotoTimeScoreAniTargetPos();
	}

	protected override IEnumerator ShowScore() {
		yield return scoreContext.ShowScore();
	}

	protected override IEnumerator ShowPhotoTimeScore() {
		yield return scoreContext.ShowPhotoTimeScore();
	}
	
	protected override void ShowResultBtn() {
		scoreContext.ShowResultBtn();
	}
	
	protected override void SetVisibleScoreRootObj(bool vis) {
		scoreContext.SetVisibleScoreRootObj(vis);
	}
	
	private int GetFanMoveCnt(int totalScore) {
		// Only the last base_score entry is used, and its index also selects score_range, so
		// score_range needs at least as many entries. Example: base 300, range 150, total 150 and
		// mov_fan 100 give atan(-1)/(π/2) = -0.5, no multiplier for a negative value, then
		// (-0.5+1)/2 = 0.25, so the result is 25.
		int standardScore = totalScore - stage.fs.base_score[stage.fs.base_score.Count-1];
		float moveCnt = (float)(Mathf.Atan((float)standardScore / stage.fs.score_range[stage.fs.base_score.Count-1]) / (Mathf.PI / 2));
		if(moveCnt > 0)
			moveCnt *= stage.fs.hscore_multi;
		moveCnt = (moveCnt + 1) / 2;
		
		int retVal = Mathf.RoundToInt(stage.fs.mov_fan * moveCnt);
		
		//최대최소 100~0사이를 벗어날 수 없음
		if(retVal < 0)
			retVal = 0;
		// The upper clamp matters when hscore_multi pushes the factor above 1.
		if(retVal >100)
			retVal = 100;
		
		return retVal;
	}
}
