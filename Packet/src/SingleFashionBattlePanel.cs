/*
 * Sets up a single-mode fashion battle between the player's outfit and one stage opponent, then
 * hands scoring and results to FashionBattleScoreContext and SingleModeStageOnStartHandler. Init
 * loads the opponent costume from a text asset, initializes the base context and the score
 * context, and computes the costume score. Only then does it create onStartHandler, which backs
 * the stage properties. GetFanMoveCnt maps a total score to a fan count between 0 and 100.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class SingleFashionBattlePanel : FashionBattleContext {
	[SerializeField] private FashionBattleScoreContext scoreContext;
	[SerializeField] protected Text _labelNpcName;
	
	SingleModeStageOnStartHandler onStartHandler = null;
	
	/// <summary>
	/// These read through onStartHandler, so they hold values only after Init has assigned it.
	/// </summary>
	SingleModeStagePrototype stage { get { return onStartHandler.stage; } }
	int chapterIdx { get { return onStartHandler.chapterIdx; } }
	int npcIdx { get { return onStartHandler.npcIdx; } }
	int stageNum { get { return onStartHandler.stageNum; } }
	List<CostumeInfo> selectedCostumeList { get { return onStartHandler.selectedCostumeList; } }

	public override bool OnHardwareBack(System.Action action = null) {
		// Returning true consumes every back press.
		return true; // no radio 
	}
	
	public override bool IsLogicalSubPanel() {
		return true;
	}

	public void Init(SingleModeStagePrototype stage, List<CostumeInfo> selectedCostumeList, int chapterIdx, int npcIdx, int stageNum) {
		List<AvatarDataHolder> avatarDataHolders = new List<AvatarDataHolder>();
		
		CCharacterCostumeHolder holder = new CCharacterCostumeHolder();
		holder.gender = GameData.Character.gender;
		holder.costumes = selectedCostumeList;
		// The player comes first and the opponent second.
		avatarDataHolders.Add(AvatarDataHolder.Make(holder, "stand"));
		
		string assetbundlePath = stage.fbEnemy;
		
		// The opponent's costume JSON is named by stage.fbEnemy plus .txt.
		TextAsset textAsset = MonoSingleton<CachedAsset>.instance.GetAssetNow<TextAsset>(AssetWhere.AssetBundle, assetbundlePath + ".txt");
		
		NPCCostumeInfo npcCostume = JsonMapper.Deserialize<NPCCostumeInfo>(textAsset.text);
		
		avatarDataHolders.Add(AvatarDataHolder.Make(npcCostume));
		
		Init(stage.fs.tc[0], avatarDataHolders, stage.fs.photoTimeNote, stage.fs.photoTimeAni);
		scoreContext.Init(stage.fs.base_score, GetFanMoveCnt, () => Mathf.RoundToInt(photoTimeScore));
		
		Def.costumeDefinition.CalcCostumeScore(tc, selectedCostumeList, stage.fs, true, stage.GetDesireAndRecommendItems(), tc.badConcepts);
		
		onStartHandler = new SingleModeStageOnStartHandler(stage, chapterIdx, npcIdx, stageNum, selectedCostumeList,
														   					 tc, GetTotalScore, GetFanMoveCntFinal);
		
		_labelNpcName.text = ST.GetNpcName(stage.npc, CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum));
	}
	
	public void OnClickShowResult() {
		onStartHandler.OnClickShowResult(this);
	}
	
	// FashionBattleContext 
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
	
	// Step은 묵시적 의미에 따라 GetBonusFms에 사용. -1이면 gacha의 경우.
	private int GetFanMoveCnt(int totalScore, int step) {
		if(step < 0)
			return 50;
			
		// The offset from the step's base score is squashed by atan into the open range -1 to 1,
		// multiplied by hscore_multi when positive, then shifted toward 0 to 1 before scaling by
		// mov_fan. Example: base 100, range 100, total 200, multiplier 1 and mov_fan 80 give
		// atan(1)/(π/2) = 0.5, then (0.5+1)/2 = 0.75, so the result is 60.
		int standardScore = totalScore - stage.fs.base_score[step];
		float moveCnt = (float)(Mathf.Atan((float)standardScore / stage.fs.score_range[step]) / (Mathf.PI / 2));
		if(moveCnt > 0)
			moveCnt *= stage.fs.hscore_multi;
		moveCnt = (moveCnt + 1) / 2;
		
		int retVal = Mathf.RoundToInt(stage.fs.mov_fan * moveCnt);
		
		//최대최소 100~0사이를 벗어날 수 없음
		if(retVal < 0)
			retVal = 0;
		// With hscore_multi above 1 the factor can pass 1, so this clamp caps the result at 100.
		if(retVal >100)
			retVal = 100;
		
		return retVal;
	}
	
	private int GetFanMoveCntFinal(int totalScore) {
		// The final count uses index 6 of the base_score and score_range tables.
		return GetFanMoveCnt(totalScore, 6);
	}
}
