/*
 * Runs a single-avatar showcase round with a rhythm-style photo time, and leaves the score display
 * to subclasses through the abstract members. Init must run first: it stores the taste-catch key,
 * avatar data, note and pose tables, and background name that the lifecycle overrides read later.
 * InitLazyLoad spawns the avatars and registers the showcase and photo-time animations.
 * OnLazyLoadDone aims the camera at the first avatar's head and starts the intro effect, which
 * chains into the main coroutine. That coroutine poses the avatar, shows the score, optionally
 * waits on WaitForNextRoundHandler, runs DoPhotoTime, then shows the photo-time score and the
 * result button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public abstract class ShowCaseContext : PanelContext {
	[SerializeField] protected AvatarContext _avatarContext;
	[SerializeField] protected CanvasGroup _roundCG;
	[SerializeField] protected Text _labelConcept;
	[SerializeField] protected PhotoTimeController photoTimeCtr;
	
	protected string tcKey = null;
	protected TasteCatchStagePrototype tc = null;
	protected List<AvatarDataHolder> avatarDataHolders = new List<AvatarDataHolder>();
	/// <summary>
	/// Keyed by note category; each value lists note table keys, and one key is drawn at random per
	/// category each round.
	/// </summary>
	protected Dictionary<int, List<string>> photoTimeNote = null;
	protected List<string> photoTimeAni = null;
	protected string bgName = null;
	public Func<bool> WaitForNextRoundHandler = null;
	
	protected float photoTimeScore = 0f;
	/// <summary>
	/// Becomes true once the first score display has finished.
	/// </summary>
	public bool photoTimeStart = false;
	float duration = 0f;
	List<PhotoTimeNotePrototype> pickedNoteInfos = new List<PhotoTimeNotePrototype>();

	public ShowCaseContext() {
		_showStatusBar = false;
	}

	protected abstract int GetTotalScore();
	protected abstract Vector3 GetPhotoTimeScoreAniTargetPos();
	protected abstract IEnumerator ShowScore();
	protected abstract IEnumerator ShowPhotoTimeScore();
	protected abstract void ShowResultBtn();
	protected abstract void SetVisibleScoreRootObj(bool vis);

	protected override void Awake() {
		base.Awake();
		
		// dress up에서 사용하는 정보로도 충분할 것이므로 늘 동일하게 init.
		_avatarContext.Init(0, false, 0, 0);
	}
	
	protected override void OnAppearStart() {
		base.OnAppearStart();
		
		// The first statScore entry of the taste-catch prototype is used as the looping background
		// music key.
		SoundManager.PlayBgm(tc.statScore[0], true);
	}

	protected override void OnCovered(bool keepActivity) {
		base.OnCovered(keepActivity);
		
		// day에 따라 다시 표시되는 journey가 있으므로 keepActivity일 때 avatar 삭제하지 않는다.
		if (!keepActivity) {
			_avatarContext.RemoveAvatarAll();
			SoundManager.StopBgm();
		}
	}
	
	protected override void OnDisappearFinish() {
		base.OnDisappearFinish();

		// Unlike OnCovered, this always removes the avatars and stops the music.
		_avatarContext.RemoveAvatarAll();
		SoundManager.StopBgm();
	}
	
	protected override IEnumerator InitLazyLoad(bool appearing) {
		_avatarContext.RemoveAvatarAll();
		// Avatar index 0 is treated as the main avatar from here on.
		yield return _avatarContext.AddAvatar(avatarDataHolders);
		
		LayeredAvatar avatarChr = _avatarContext.GetAvatar(0);
		avatarChr.transform.localPosition = Vector3.zero;
		
		Dictionary<string, EmotionAnimationClipInfo> animInfoMap = null;
		AnimationClipHolder idle = null;
		string showcaseAniName = _avatarContext.GetAvatar(0).gender == Gender.w ? "w_showcase" : "m_showcase";
		NpcAniPrototype npcAni = Def.npcDefinition.npcAnis[showcaseAniName];
		// Fills idle and animInfoMap with the showcase sequence for the avatar's gender; the
		// photo-time clips are then added to the same map.
		npcAni.GetAnimSequence(out idle, ref animInfoMap);
		
		// Each pose gets the key photoTime_0, photoTime_1 and so on, matching the names
		// DoPhotoTime plays; Dictionary.Add throws if such a key already exists.
		for(int i = 0; i < photoTimeAni.Count; ++i) {
			AnimationClipHolder tmpAni = ABManager.LoadAsset<AnimationClipHolder>(photoTimeAni[i] + ".fbx");
			EmotionAnimationClipInfo tmpEmotionInfo = new EmotionAnimationClipInfo();
			tmpEmotionInfo.clips = tmpAni.animationClips;
			animInfoMap.Add("photoTime_" + i, tmpEmotionInfo);
		}
		
		avatarChr.EmotionAnimationController.Init(idle.animationClips[0], animInfoMap);
		
		photoTimeCtr.Reset();
		photoTimeCtr.gameObject.SetActive(false);
		yield return 0;		
	}	
	
	protected override IEnumerator OnLazyLoadDone() {
		yield return base.OnLazyLoadDone();
		
		photoTimeCtr.avatar = _avatarContext.GetAvatar(0);
		
		// Aims 0.3 units below the head's world height; both the camera target and the camera's
		// own y use this value, so the view stays level with it.
		float headHeight = photoTimeCtr.avatar.GetHeadTransform().position.y - 0.3f;
		
		_avatarContext.avatarCamera.GetComponent<TargetCamera>().targetHeight = headHeight;
		_avatarContext.avatarCamera.transform.position = new Vector3(_avatarContext.avatarCamera.transform.position.x, headHeight, _avatarContext.avatarCamera.transform.position.z);
		
		StartCoroutine(_ShowStartEffect());
	}

	public override void InitBackground() {
		// Assigned before the base call; the lighting component is then read from the shared
		// background object that PanelContext holds.
		_bgName = bgName;
		
		base.InitBackground();
		
		photoTimeCtr.bgAvatarLighting = PanelContext._bg.GetComponent<AvatarLighting>();
	}

	public void Init(string tcKey, List<AvatarDataHolder> avatarDataHolders, Dictionary<int, List<string>> photoTimeNote, List<string> photoTimeAni, string bgName) {
		this.tcKey = tcKey;
		this.tc = Def.tasteCatchDefinition.tasteCatchs[tcKey];
		this.avatarDataHolders = avatarDataHolders;
		this.photoTimeNote = photoTimeNote;
		this.photoTimeAni = photoTimeAni;
		this.bgName = bgName;
		this.photoTimeStart = false;
		
		_labelConcept.text = ST.GetTasteCatchTitle(tcKey);
	}
	
	IEnumerator _ShowStartEffect() {
		UIGameStartEff gameStartEff = ObjectPool.SpawnFromResourceTo<UIGameStartEff>("Prefab/UIPanel/GameStartEff", transform);
		gameStartEff.Init("sc", ST.Get("FashionShowMyBag_Title_sc"), ST.GetTasteCatchTitle(tcKey));

		yield return new WaitForSeconds(2.5f);
		
		yield return Util.RollUp(this, 0.2f, 1f, 0f, delegate(float v) {
			gameStartEff.GetComponent<CanvasGroup>().alpha = v;
		});
		
		gameStartEff.gameObject.SetActive(false);
		ObjectPool.Unspawn(gameStartEff.gameObject);
		StartCoroutine(_DoProcessSetPoseMainAvatar());
	}
	
	IEnumerator _DoProcessSetPoseMainAvatar() {
		string showcaseAniName = _avatarContext.GetAvatar(0).gender == Gender.w ? "w_showcase" : "m_showcase";
		NpcAniPrototype npcAni = Def.npcDefinition.npcAnis[showcaseAniName];
		
		// A random-type sequence needs only action0; otherwise there is one name per clip, so
		// three clips give action0, action1 and action2.
		int aniCnt = npcAni.type == NpcAniSeqType.rnd ? 1 : npcAni.ani.Count;
		
		List<string> aniNames = new List<string>();
		for(int i = 0; i < aniCnt; ++i) {
			aniNames.Add(string.Format("action{0}", i));
		}
		
		_avatarContext.GetAvatar(0).EmotionAnimationController.PlaySeq(aniNames, npcAni.type, 0.5f);
		
		yield return new WaitForSeconds(1.5f);

		// Look-at stays locked on through photo time until the result step releases the lock.
		_avatarContext.GetAvatar(0).IKLookAt = true;
		_avatarContext.GetAvatar(0).IKLookAtChangeLock = true;
		
		yield return ShowScore();
		
		photoTimeStart = true;
		
		yield return new WaitForSeconds(1.2f);
		
		// With no handler set, the round goes on right after the 1.2 second pause.
		if (WaitForNextRoundHandler != null)
			yield return Util.WaitForSignal(WaitForNextRoundHandler);
		
		_avatarContext.GetAvatar(0).EmotionAnimationController.StopSeq();
		_avatarContext.GetAvatar(0).transform.localEulerAngles = Vector3.zero;
		
		// Notes are drawn here, before DoPhotoTime, so the controller gets the total note count up
		// front; DoPhotoTime replays pickedNoteInfos in the same dictionary order. Example: two
		// categories whose picks hold 6 and 4 notes give totalNoteCnt 10.
		int totalNoteCnt = 0;
		pickedNoteInfos.Clear();
		foreach(var elem in photoTimeNote) {
			PhotoTimeNotePrototype noteInfo = Def.singleModeDefinition.photoTimeNote[elem.Value.GetRandom()];
			pickedNoteInfos.Add(noteInfo);
			totalNoteCnt += noteInfo.note.Count;
		}
		
		int totalScore = GetTotalScore();
		photoTimeCtr.SetStat(ST.Get("photoTime"), totalScore, totalNoteCnt);
		yield return DoPhotoTime();
		
		// Resumes the showcase pose sequence that was stopped for photo time.
		_avatarContext.GetAvatar(0).EmotionAnimationController.PlaySeq(aniNames, npcAni.type, 0.5f);
		
		yield return ShowPhotoTimeScore();
		
		yield return new WaitForSeconds(1.5f);
		
		_avatarContext.GetAvatar(0).IKLookAtChangeLock = false;
		
		ShowResultBtn();
	}
	
	IEnumerator DoPhotoTime() {
		// The score UI stays hidden for the whole photo time and is shown again at the end.
		SetVisibleScoreRootObj(false);
		
		photoTimeCtr.gameObject.SetActive(true);
		
		Vector3 targetPos = GetPhotoTimeScoreAniTargetPos();
		
		GameObject effPrefab = ObjectPool.SpawnFromAssetBundleTo("effscene_photoTimeObj", transform);
		
		yield return new WaitForSeconds(2f);
		
		effPrefab.SetActive(false);
		
		int noteCnt = 0;
		int pickIdx = 0;
		foreach(var elem in photoTimeNote) {
			// 카테고리당 랜덤하게 하나의 포즈를 선택한다.
			int photoTimeAniIdx = UnityEngine.Random.Range(0, photoTimeAni.Count);
			_avatarContext.GetAvatar(0).EmotionAnimationController.Play("photoTime_" + photoTimeAniIdx, 0.5f, true, false);
		
			PhotoTimeNotePrototype noteInfo = pickedNoteInfos[pickIdx++];
			noteCnt += noteInfo.note.Count;
			
			// Categories play one after another; each PlayNotes call must finish before the next
			// pose starts.
			yield return photoTimeCtr.PlayNotes(noteInfo, targetPos);
		}
		
		// Waits for notes still being judged after the last PlayNotes call returns.
		yield return new WaitUntil(photoTimeCtr.IsFinishAllNoteProcess);
		
		ObjectPool.Unspawn(effPrefab);
		yield return new WaitForSeconds(0.5f);

		// The average points per note choose the crowd sound: 45 points over 10 notes gives 4.5,
		// which plays Cheer_Small, and an average below 3 plays no sound.
		float avgScore = photoTimeCtr.totalScorePt / noteCnt;
		if(avgScore >= 5f) {
			SoundManager.PlayOneShot("Cheer_Big");
		} else if(avgScore >= 4f) {
			SoundManager.PlayOneShot("Cheer_Small");
		} else if(avgScore >= 3f) {
			SoundManager.PlayOneShot("Clapping");
		}
		
		photoTimeCtr.gameObject.SetActive(false);

		// Kept for subclasses, such as the photo-time score getter that the single-mode panels
		// pass to their score context.
		photoTimeScore = photoTimeCtr.curStatScore;
		
		SetVisibleScoreRootObj(true); 
	}
}
