/*
 * Runs a fashion-show sequence on a panel: avatars load hidden, walk down the runway one at a
 * time, and the last one poses, shows its score, plays a photo-time note game and then shows
 * result buttons. Init must run before the panel appears, because the appear, background and
 * lazy-load hooks all read tc, avatarDataHolders and the photo-time data. Control passes from
 * OnAppearFinish to the start effect and then to a chain of walk coroutines. Each walker starts
 * the next one and sends itself off, and the last walker starts _DoProcessSetPoseMainAvatar, which
 * calls DoPhotoTime. Shared state ties these steps together: AppearAvatar writes duration, the
 * walk coroutine writes needStopPositionZ, and the pose step fills photoTimePickedNote for
 * DoPhotoTime. Subclasses supply scoring and score UI through the abstract members.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public abstract class FashionShowContext : PanelContext
{
	[SerializeField] protected AvatarContext _avatarContext;

	[SerializeField] protected CanvasGroup _roundCG;
	[SerializeField] protected Text _labelConcept;

	[SerializeField] protected Button _btnSkip;

	// 화보찍기
	[SerializeField] protected MultiCameraBackground _multicamAnim;
	[SerializeField] protected TargetCamera photoTimeCam;
	[SerializeField] protected PhotoTimeController photoTimeCtr;

	// 데이터
	protected string tcKey;
	protected TasteCatchStagePrototype tc;
	/// <summary>
	/// Maps each key to candidate note-set names; each round one name per key is picked at random
	/// into photoTimePickedNote.
	/// </summary>
	protected Dictionary<int, List<string>> photoTimeNote;
	protected List<string> photoTimeAni;
	private Dictionary<int, string> photoTimePickedNote = new Dictionary<int, string>();
	/// <summary>
	/// Optional gate; when set, the pose sequence waits on it through Util.WaitForSignal before
	/// photo time begins.
	/// </summary>
	public System.Func<bool> WaitForNextRoundHandler;

	protected Animator _bgAnimator;

	protected List<AvatarDataHolder> avatarDataHolders = new List<AvatarDataHolder>();

	// 보상 계산 및 셋업
	protected float photoTimeScore;
	public bool photoTimeStart;

	/// <summary>
	/// Length of the first clip of the stop animation, set by AppearAvatar and used to work out
	/// where a walking avatar counts as stopping.
	/// </summary>
	private float duration;

	/// <summary>
	/// Z where avatars stop; set to minus fsDistOffset and reused by the exit walk, by skip and to
	/// place the photo camera.
	/// </summary>
	protected float needStopPositionZ;

	public FashionShowContext()
	{
		_showStatusBar = false;
	}

	abstract protected int GetTotalScore();
	abstract protected Vector3 GetPhotoTimeScoreAniTargetPos();
	abstract protected IEnumerator ShowScore();
	abstract protected IEnumerator ShowPhotoTimeScore();
	abstract protected void ShowResultBtn();
	abstract protected void SetVisibleScoreRootObj(bool vis);

	protected override void Awake()
	{
		base.Awake();
		_avatarContext.Init(0, false, 0, 0);
		// Camera-animation events arrive as JSON strings and are routed to
		// OnMultiCamAnimEventActivate.
		_multicamAnim.onEventActive.Add(OnMultiCamAnimEventActivate);
	}

	protected override void OnAppearStart()
	{
		base.OnAppearStart();
		// The stage's first stat picks the BGM, so tc must already be set through Init.
		SoundManager.PlayBgm(tc.statScore[0], true);
	}

	protected override void OnAppearFinish()
	{
		base.OnAppearFinish();
		StartCoroutine (_ShowStartEffect ());
	}

	protected override void OnCovered(bool keepActivity)
	{
		base.OnCovered(keepActivity);
		// When the panel is covered but kept active, avatars and music are left running.
		if (!keepActivity) {
			_avatarContext.RemoveAvatarAll ();
			SoundManager.StopBgm ();
		}
	}
			
	protected override void OnDisappearFinish()
	{
		base.OnDisappearFinish();

		_avatarContext.RemoveAvatarAll();
		SoundManager.StopBgm();
	}

	protected override IEnumerator InitLazyLoad(bool appearing)
	{
		_avatarContext.RemoveAvatarAll();

		// Polls each frame until every avatar in avatarDataHolders has loaded.
		AsyncRequest<bool> ar = _avatarContext.AddAvatar (avatarDataHolders, false);
		while (!ar.isDone) {
			yield return 0;
		}

		// All avatars start hidden; AppearAvatar activates them one at a time.
		for (int i = 0;i < avatarDataHolders.Count; ++i) {
			_avatarContext.GetAvatar(i).gameObject.SetActive(false);
		}

		// Prepares the first avatar so that its animations and duration are ready before it walks.
		yield return AppearAvatar (0);

		// 카메라
		photoTimeCam.gameObject.SetActive(false);

		// 화보찍기 UI 셋업
		photoTimeCtr.Reset();
		photoTimeCtr.gameObject.SetActive (false);
	}

	IEnumerator StartFashionShow()
	{
		// Not awaited: the walk chain runs on its own coroutines while the skip button is shown.
		StartCoroutine (_DoProcessAppearMainAvatar (0));
		_btnSkip.gameObject.SetActive(true);

		yield return 0;
	}

	public override void InitBackground()
	{
		base.InitBackground();

		CostumeStatType statOfStage = tc.statScore[0];
		SingleModeDirectingPrototype stageDirecting = Def.singleModeDefinition.directing[statOfStage];
		var bgObject = _avatarContext.ShowBg(stageDirecting.bg, AvatarContext.BGType.Full3D);
		_bgAnimator = bgObject.GetComponent<Animator>();
		photoTimeCtr.bgAvatarLighting = bgObject.GetComponent<AvatarLighting>();
	}

	public void Init(string tcKey, TasteCatchStagePrototype tc, List<AvatarDataHolder> avatarDataHolders, Dictionary<int, List<string>> photoTimeNote, List<string> photoTimeAni)
	{
		this.tcKey = tcKey;
		this.tc = tc;
		this.avatarDataHolders = avatarDataHolders;
		this.photoTimeNote = photoTimeNote;
		this.photoTimeAni = photoTimeAni;

		_roundCG.gameObject.SetActive (false);
		_btnSkip.gameObject.SetActive(false);

		photoTimeStart = false;
	}

	public void OnClickSkip()
	{
		// Ends every coroutine on this behaviour, including chained walk and exit coroutines,
		// before jumping to the last avatar.
		StopAllCoroutines();
		StartCoroutine(_Doskip());
	}


	// -----------------------------------------------------------------
	// Start Effect
	// -----------------------------------------------------------------
	IEnumerator _ShowStartEffect()
	{
		var gameStartEff = ObjectPool.SpawnFromResourceTo<UIGameStartEff>("Prefab/UIPanel/GameStartEff", this.transform);
		if (this is AuditionPlayPanel) {
			// Audition panels use the contest title of the current audition's first stage for
			// Gender.w instead of the taste-catch title.
			gameStartEff.Init ("sh", ST.Get("FashionShowMyBag_Title_sh"), ST.GetContestTitle (Def.auditionDefinition.GetCurrentAuditionInfo(Gender.w).tc[0]));
		} else {
			gameStartEff.Init ("sh", ST.Get("FashionShowMyBag_Title_sh"), ST.GetTasteCatchTitle (tcKey));
		}
		yield return new WaitForSeconds (2.5F);
		// Fades the start effect by writing the values from Util.RollUp into its CanvasGroup alpha
		// before the effect is returned to the pool.
		yield return Util.RollUp(this, 0.2F, 1F, 0F, v =>
			{
				gameStartEff.GetComponent<CanvasGroup>().alpha = (float) v;
			}
		);
		gameStartEff.gameObject.SetActive (false);
		ObjectPool.Unspawn (gameStartEff.gameObject);

		StartCoroutine( StartFashionShow() );
	}

	// 점수 스킵
	IEnumerator _Doskip()
	{
        LayeredAvatar avatar = null;
		// Hides every loaded avatar except the last, whose reference is kept for posing.
		for (int i = 0; i < avatarDataHolders.Count; ++i) {
            if (_avatarContext.GetAvatar(i) != null)
            {
                if (i == avatarDataHolders.Count - 1)
                {
                    avatar = _avatarContext.GetAvatar(i);
                }
                else
                {
                    _avatarContext.GetAvatar(i).gameObject.SetActive(false);
                }
            }
		}

		// Re-runs the animation setup for the last avatar, then points the cameras at it.
		yield return AppearAvatar (avatarDataHolders.Count - 1);

        _multicamAnim.forGender = avatar.gender;
		_multicamAnim.targets.Clear();
		_multicamAnim.targets.Add(avatar.transform);
		// Places the last avatar straight at the stop point, centred on x and keeping its height.
		avatar.transform.localPosition = new Vector3(0f, avatar.transform.localPosition.y, needStopPositionZ);
		DoProcessCEvent ("[3, 10, 11]");

		StartCoroutine(_DoProcessSetPoseMainAvatar());
	}

	IEnumerator AppearAvatar(int idx)
	{
		var avatar = _avatarContext.GetAvatar (idx);
		avatar.gameObject.SetActive (true);

        // 아바타 Animater 설정
        Dictionary<string, EmotionAnimationClipInfo> animInfoMap = null; // 감정 애니 소스
        AnimationClipHolder idle = null; //대기 동작

        // npc 연출인데 현재는 고정임
        var npc = Def.npcDefinition.npcAnis[tc.npcAnis[0]];
        npc.GetAnimSequence (out idle, ref animInfoMap, "action");

        // walking 애니 로딩 추가
        CostumeStatType statOfStage = tc.statScore[0];
        SingleModeDirectingPrototype stageDirecting = Def.singleModeDefinition.directing[statOfStage];
        // The looping walk uses the "_Loop.fbx" asset, and the one-shot stop uses the bare name
        // with ".fbx".
        AnimationClipHolder animWalk = ABManager.LoadAsset<AnimationClipHolder>(stageDirecting.walkingAni + "_Loop.fbx"); //걷기 동작
        EmotionAnimationClipInfo infoAnimWalk = new EmotionAnimationClipInfo();
        infoAnimWalk.clips = animWalk.animationClips;
        animInfoMap.Add("walk", infoAnimWalk);

        AnimationClipHolder animStop = ABManager.LoadAsset<AnimationClipHolder>(stageDirecting.walkingAni + ".fbx");
        duration = animStop.animationClips[0].length;
        EmotionAnimationClipInfo infoAnimStop = new EmotionAnimationClipInfo();
        infoAnimStop.clips = animStop.animationClips;
        animInfoMap.Add("stop", infoAnimStop);

        // PhotoTime Note 관련 애니메이션
        for (int i = 0; i < photoTimeAni.Count; i++)
        {
            var aniclip = ABManager.LoadAsset<AnimationClipHolder> (photoTimeAni[i] + ".fbx");
            var infoAnimData = new EmotionAnimationClipInfo();
            infoAnimData.clips = aniclip.animationClips;
            animInfoMap.Add("photoTime_" + i, infoAnimData);
        }

        // 애니메이션 주입
        avatar.EmotionAnimationController.Init (idle.animationClips [0], animInfoMap);

		//로딩애니 감추기
		avatar.transform.localPosition = new Vector3 (25, 0.02f, -7);
        yield return new WaitForSeconds (0.5f);
	}

	// 메인 아바타 등장
	IEnumerator _DoProcessAppearMainAvatar(int idx)
	{
		CostumeStatType statOfStage = tc.statScore [0];
		SingleModeDirectingPrototype stageDirecting = Def.singleModeDefinition.directing[statOfStage];
		var avatar = _avatarContext.GetAvatar (idx);

		// Example: with stop speed 1.0, duration 2.0 and fsDistOffset 0.5, needStopDist is 2.5 and
		// needStopPositionZ is -0.5, so the loop triggers once z rises above -2.5.
		float walkSpeed = Def.animDefinition.walkSpeed[stageDirecting.walkingAni].loop;
		float stopSpeed = Def.animDefinition.walkSpeed[stageDirecting.walkingAni].stop;
		float needStopDistOffset = Def.animDefinition.walkSpeed[stageDirecting.walkingAni].fsDistOffset;
		needStopPositionZ = -needStopDistOffset;
		float needStopDist = stopSpeed * duration + needStopDistOffset;
		
		// Walkers enter from z = -7 in the right lane (x = 0.25), facing forward.
		avatar.transform.localPosition = new Vector3 (0.25f, 0.02f, -7);
		avatar.transform.localEulerAngles = Vector3.zero;

		avatar.ResetJiggleBones ();

		avatar.EmotionAnimationController.Play ("walk");
		_multicamAnim.forGender = avatar.gender;
		_multicamAnim.targets.Clear ();
		_multicamAnim.targets.Add (avatar.transform);

		float camAniSpeedRat = Def.animDefinition.walkSpeed[stageDirecting.walkingAni].camAniSpeed;
		// The camera flow speed is scaled per walking animation so the cameras keep pace with the
		// walk.
		_multicamAnim.CrossFadeAnim ("mainCamFlow", camAniSpeedRat);
		_bgAnimator.CrossFade ("main", 0.1f);
        while (true) {
			// Once past the threshold, the next avatar is prepared (including AppearAvatar's 0.5 s
			// wait) and starts walking while this one exits; the last avatar instead picks a
			// camera and starts posing.
			if (avatar.transform.localPosition.z > -needStopDist) {
				if (idx + 1 < avatarDataHolders.Count) {
					yield return AppearAvatar (idx + 1);
					StartCoroutine (_DoProcessAppearMainAvatar (idx + 1)); // 왔으니 이제 포즈 잡자
					StartCoroutine (_DoProcessDisAppearMainAvatar (idx)); // 정지했으니 이제 다시 들어오자
				} else {
					DoProcessCEvent ("[3, 10, 11]");
					StartCoroutine(_DoProcessSetPoseMainAvatar());
				}
				break;
			}
			yield return 0;
		}
		yield return 0;
	}

	// 메인 아바타 퇴장
	IEnumerator _DoProcessDisAppearMainAvatar(int idx)
	{
		var avatar = _avatarContext.GetAvatar (idx);
		// The exit jumps the avatar to the stop point in the left lane (x = -0.25), turned 180
		// degrees, and walks it back until z drops below -7, then hides it.
		avatar.transform.localPosition = new Vector3 (-0.25f, 0.02f, needStopPositionZ);
		avatar.transform.localEulerAngles = new Vector3 (0, 180, 0);

		avatar.ResetJiggleBones();

		avatar.EmotionAnimationController.StopSeq ();
		avatar.EmotionAnimationController.Play ("walk");

		while (true) {
			if(avatar.transform.localPosition.z < -7) {
				avatar.gameObject.SetActive (false);
				break;
			}
			yield return 0;
		}
		yield return 0;
	}

	IEnumerator _DoProcessSetPoseMainAvatar()
	{
		// Skip is hidden from here on, since skip itself restarts from this pose sequence.
		_btnSkip.gameObject.SetActive(false);

		LayeredAvatar avatar = _avatarContext.GetAvatar (avatarDataHolders.Count - 1);
		avatar.transform.localPosition = new Vector3 (0f, 0.02f, avatar.transform.localPosition.z);

		avatar.ResetJiggleBones ();
		// Play returns the stop clip's length; the action sequence starts 0.5 s before the stop
		// clip ends.
		float stopTime = avatar.EmotionAnimationController.Play ("stop", 0f, false);

		yield return new WaitForSeconds (stopTime - 0.5f);

		var npc = Def.npcDefinition.npcAnis [tc.npcAnis [0]];
		// Random-type NPC sequences use a single action slot; other types use one per entry, so
		// three entries give action0 to action2.
		int aniCnt = npc.type == NpcAniSeqType.rnd ? 1 : npc.ani.Count;
		List<string> aniNames = new List<string> ();
		for (int i = 0; i < aniCnt; ++i) {
			aniNames.Add (string.Format ("action{0}", i));
		}
		avatar.EmotionAnimationController.PlaySeq (aniNames, npc.type, 0.5f);

		yield return new WaitForSeconds(2F);

        avatar.IKLookAt = true;
		avatar.IKLookAtChangeLock = true;

		yield return ShowScore ();

        // Public flag that is set once the main score has been shown.
        photoTimeStart = true;

		// 애니메이션 완료 시간만큼만 대기
		yield return new WaitForSeconds(1.2f);

        if (WaitForNextRoundHandler != null)
            yield return Util.WaitForSignal(WaitForNextRoundHandler);

		avatar.EmotionAnimationController.StopSeq ();
		avatar.transform.localEulerAngles = Vector3.zero;

		// Example: with keys {1: [a, b], 2: [c]}, either a or b is picked plus c; if the pick has
		// 4 notes and c has 3, SetStat gets 7.
		int totalNoteCnt = 0;
		photoTimePickedNote.Clear();
		foreach (var elem in photoTimeNote) {
			photoTimePickedNote[elem.Key] = elem.Value.GetRandom();
			var noteInfo = Def.singleModeDefinition.photoTimeNote [photoTimePickedNote[elem.Key]];
			totalNoteCnt += noteInfo.note.Count;
		}
		photoTimeCtr.SetStat (ST.Get ("photoTime"), GetTotalScore (), totalNoteCnt);

		yield return DoPhotoTime ();

		// Resumes the action sequence after photo time, while the photo-time score is shown.
		avatar.EmotionAnimationController.PlaySeq (aniNames, npc.type, 0.5f);

		yield return ShowPhotoTimeScore ();

		yield return new WaitForSeconds (1.5f);

		// Releases the look-at lock set before ShowScore.
		avatar.IKLookAtChangeLock = false;

		photoTimeCam.gameObject.SetActive (false);

		ShowResultBtn ();
	}

	IEnumerator DoPhotoTime()
	{
		SetVisibleScoreRootObj (false);

		LayeredAvatar avatar = _avatarContext.GetAvatar (avatarDataHolders.Count - 1);

		photoTimeCam.gameObject.SetActive(true);
		photoTimeCam.GetComponent<TargetCamera>().targetHeight = Def.singleModeDefinition.photoTimeConst.heightOfPhotoCam;
        // Places the camera at the configured height, distOfPhotoCam along z from the stop point,
        // and aims it at the avatar's hips.
        photoTimeCam.transform.localPosition = new Vector3 (0, Def.singleModeDefinition.photoTimeConst.heightOfPhotoCam,
			needStopPositionZ + Def.singleModeDefinition.photoTimeConst.distOfPhotoCam);
		photoTimeCam.target = null;
		photoTimeCam.target = avatar.GetHipTransform();

		photoTimeCtr.gameObject.SetActive (true);
		photoTimeCtr.avatar = avatar;

		Vector3 targetPos = GetPhotoTimeScoreAniTargetPos();
		avatar.SetEyeLookAtTarget(photoTimeCam.transform);

		var effPrefab = ObjectPool.SpawnFromAssetBundleTo("effscene_photoTimeObj", transform);
		yield return new WaitForSeconds(2);

		effPrefab.SetActive (false);

		int noteCnt = 0;
		// For each note set, plays a random photoTime_ pose and the notes picked earlier in the
		// pose step; noteCnt ends equal to the total passed to SetStat.
		foreach (var elem in photoTimeNote) {
			int photoTimeAniIdx = UnityEngine.Random.Range(0, photoTimeAni.Count);
			avatar.EmotionAnimationController.Play("photoTime_" + photoTimeAniIdx, 0.5f);
			var noteInfo = Def.singleModeDefinition.photoTimeNote [photoTimePickedNote[elem.Key]];
			noteCnt += noteInfo.note.Count;
			yield return photoTimeCtr.PlayNotes (noteInfo, targetPos);
		}

		// PlayNotes may return before the notes have resolved, so this waits until the controller
		// reports that all are done.
		yield return new WaitUntil (photoTimeCtr.IsFinishAllNoteProcess);

		ObjectPool.Unspawn (effPrefab);

		yield return new WaitForSeconds(0.5f);

		// Example: 40 points over 8 notes averages 5, which plays Cheer_Big; averages below 3 play
		// no sound.
		float avgScore = photoTimeCtr.totalScorePt / noteCnt;
		if (avgScore >= 5.0f) {
			SoundManager.PlayOneShot ("Cheer_Big");
		} else if (avgScore >= 4.0f) {
			SoundManager.PlayOneShot ("Cheer_Small");
		} else if (avgScore >= 3.0f) {
			SoundManager.PlayOneShot ("Clapping");
		}

		photoTimeCam.gameObject.SetActive (false);
		photoTimeCtr.gameObject.SetActive (false);

		// Stored for the subclass's photo-time score display.
		photoTimeScore = photoTimeCtr.curStatScore;

		avatar.transform.localPosition = new Vector3 (0f, avatar.transform.localPosition.y, avatar.transform.localPosition.z);
		avatar.transform.localEulerAngles = Vector3.zero;
		avatar.ResetJiggleBones ();

		// Gaze returns from the photo camera to the current show camera.
		avatar.SetEyeLookAtTarget(_multicamAnim.GetCurCamera ().transform);
		SetVisibleScoreRootObj (true);
	}
		
	// 이벤트
	private void OnMultiCamAnimEventActivate(string param)
	{
		// The event parameter is a JSON object of string keys to string values; each key chooses
		// an action.
		var dicData = JsonMapper.Deserialize<Dictionary<string, string>>(param);

		foreach (var elem in dicData) {
			switch (elem.Key) {
			case "cr":	//랜덤 카메라 처리. 현재 춤출 때만 나옴
				// Random.Range(0, 2) returns 0 or 1, so the random camera switch happens about
				// half the time.
				if(UnityEngine.Random.Range(0, 2) % 2 == 0) {
					DoProcessCEvent (elem.Value);
				}
				break;
			case "c": //Cxxx 이벤트
				DoProcessCEvent (elem.Value);
				break;
			case "setPose":
				StartCoroutine (_DoProcessSetPoseMainAvatar ());
				break;
			}
		}
	}

	private void DoProcessCEvent(string param)
	{
		// The parameter is a JSON int array of camera numbers, for example "[3, 10, 11]".
		var camList = JsonMapper.Deserialize<List<int>> (param);
		var curCam = _multicamAnim.GetCurCamera ();

        // The current camera is removed only when more than one candidate remains, so the list is
        // never emptied.
        if (curCam != null && camList.Count > 1) { // 카메라가 이전꺼랑 같은건 빼자
			// Reads the number after the first six characters of the parent's name; for example,
			// with current Camera010, [3, 10, 11] becomes [3, 11], and a pick of 3 activates
			// "Camera003".
			int camNum = int.Parse (curCam.transform.parent.name.Substring (6));
			camList.Remove (camNum);
		}

		_multicamAnim.SetActiveCamearaByName (string.Format ("Camera{0:000}", camList.GetRandom()));

        // Only when the camera actually changes does the avatar context get the new camera and
        // every active avatar's gaze get retargeted to it.
        if (curCam != _multicamAnim.GetCurCamera()) {
			_avatarContext.avatarCamera = _multicamAnim.GetCurCamera ();

			for (int i = 0; i < avatarDataHolders.Count; ++i) {
                if (_avatarContext.GetAvatar(i) != null && _avatarContext.GetAvatar(i).gameObject.activeInHierarchy)
                {
                    _avatarContext.GetAvatar(i).SetEyeLookAtTarget(_multicamAnim.GetCurCamera().transform);
                }
			}

         }
	}
}
