/*
 * Runs the single-mode fashion show. Init builds one avatar from the character's gender and the
 * chosen costumes, and starts the base show with the stage's first fashion-show entry, photo
 * timings and background. It then sets up the score display and the costume score, and finally
 * creates the handler that the stage getters read from. Score display and result hooks are
 * forwarded to scoreContext. GetFanMoveCnt turns a total score into a fan movement count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class SingleShowCasePanel : ShowCaseContext {
	[SerializeField]
	protected SingleFashionShowScoreContext scoreContext;
	[SerializeField]
	protected Text _labelNpcName;

	SingleModeStageOnStartHandler onStartHandler;

	/// <summary>
	/// These getters read onStartHandler, which is assigned only at the end of Init, so they are
	/// usable only after Init.
	/// </summary>
	SingleModeStagePrototype stage { get { return onStartHandler.stage; } }
	int chapterIdx { get { return onStartHandler.chapterIdx; } }
	int npcIdx { get { return onStartHandler.npcIdx; } }
	int stageNum { get { return onStartHandler.stageNum; } }
	List<CostumeInfo> selectedCostumeList { get { return onStartHandler.selectedCostumeList; } }

	public override bool OnHardwareBack(System.Action action = null)
	{
		return true;	//戻れない
	}

	public override bool IsLogicalSubPanel() { return true; }
	
	public void Init(SingleModeStagePrototype stage, List<CostumeInfo> selectedCostumeList, int chapterIdx, int npcIdx, int stageNum) {
		List<AvatarDataHolder> avatarDataHolders = new List<AvatarDataHolder>();
		CCharacterCostumeHolder characterCostumeHolder = new CCharacterCostumeHolder();
		characterCostumeHolder.gender = GameData.Character.gender;
		characterCostumeHolder.costumes = selectedCostumeList;
		avatarDataHolders.Add(AvatarDataHolder.Make(characterCostumeHolder, "stand"));

		Init(stage.fs.tc[0], avatarDataHolders, stage.fs.photoTimeNote, stage.fs.photoTimeAni, stage.bg);

		_labelNpcName.text = ST.GetNpcName(stage.npc, CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum), -1);

		scoreContext.Init(stage.clear_cond, 
						  GetFanMoveCnt, 
						  () => Mathf.RoundToInt(photoTimeScore));	
		
		Def.costumeDefinition.CalcCostumeScore(tc, 
											   selectedCostumeList,
											   stage.fs,
											   true, // singleModeでも得意衣装がこれまでの仕様なので…
											   stage.GetDesireAndRecommendItems(),
											   tc.badConcepts);

		onStartHandler = new SingleModeStageOnStartHandler(
			stage, 
			chapterIdx, 
			npcIdx, 
			stageNum, 
			selectedCostumeList,
			tc, 
			GetTotalScore,
			GetFanMoveCnt
		);
	}

	public void OnClickShowResult() {
		onStartHandler.OnClickShowResult(this);
	}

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

	/// <summary>
	/// Turns the avatar back to face front over 0.5 s the shorter way. For example, starting at
	/// 270° the end becomes 360°, a 90° turn instead of 270° back.
	/// </summary>
	protected override void ShowResultBtn() {
		if (_avatarContext.GetAvatar(0)) {
			// 正面へ戻す回転
			float StartAr = _avatarContext.GetAvatar(0).transform.localEulerAngles.y;
			float EndAr = 0;
			if (StartAr - EndAr > 180.0f) EndAr += 360.0f;
			else if (EndAr - StartAr > 180.0f) EndAr -= 360.0f;
			Util.RollUp(this, 0.5f, 0.0f, 1.0f, delegate(float v) {
				_avatarContext.GetAvatar(0).transform.localEulerAngles = new Vector3(0.0f, Mathf.Lerp(StartAr, EndAr, v), 0.0f);
			}, null, Util.EasedInOutValue);
		}
		scoreContext.ShowResultBtn();
	}

	protected override void SetVisibleScoreRootObj(bool vis) {
		scoreContext.SetVisibleScoreRootObj(vis);
	}
	
	/// <summary>
	/// Maps the score gap to the last base score onto 0 to mov_fan and clamps the result to 0..100.
	/// The arctangent gives a value between -1 and 1, and only positive values are scaled by
	/// hscore_multi. Example: base 1000, range 500, total 1500 gives atan(1)/(π/2) = 0.5; with
	/// multiplier 1 that becomes 0.75, and with mov_fan 80 the result is 60. A score equal to the
	/// base gives half of mov_fan.
	/// </summary>
	int GetFanMoveCnt(int totalScore) {
		int difference = totalScore - stage.fs.base_score[stage.fs.base_score.Count - 1];
		float f = Mathf.Atan((float)difference / stage.fs.score_range[stage.fs.base_score.Count - 1]) / (Mathf.PI / 2);
		if (f > 0.0f) {
			f *= stage.fs.hscore_multi;
		}
		f = (f + 1.0f) / 2; // 0～1
		int fanMove = Mathf.RoundToInt(stage.fs.mov_fan * f);
		if (fanMove < 0) fanMove = 0; if (fanMove > 100) fanMove = 100;
		return fanMove;
	}
}
