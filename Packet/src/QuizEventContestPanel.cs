/*
 * Runs a repeating two-contestant quiz round for a quiz event. Each round fetches quiz data from
 * the server, loads both contestants' avatars and animations, and walks them forward under a
 * multi-camera animation. It then waits for the player to pick left or right; a pick spends a
 * ticket through a server request, after which the panel plays win/lose animations, shows scores,
 * names and levels, and flies one icon per newly earned point into the counter before starting the
 * next round. Init(eventId) must run before lazy loading, and InitBackground must have set
 * _bgAnimator before the private Init runs; the avatarWalking and avatarStopping flags are shared
 * with LateUpdate, which pins avatar pose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Packet;

public class QuizEventContestPanel : PanelContext, IAvatarVisibleControllable
{
	[SerializeField]
	public AvatarContext _avatarContext;

	[SerializeField]
	private Camera _backCamera;

	[SerializeField]
	private MultiCameraBackground _multicamAnim;

	[SerializeField]
	private Text _ticketCntText;

	[SerializeField]
	private Text _PtCntText;

	[SerializeField]
	private CanvasGroup _conceptCanvasGroup;

	[SerializeField]
	private Text _contestConceptText;

	[SerializeField]
	private Text _questionText;

	[SerializeField]
	private RawImage _ptIcon;

	[SerializeField]
	private ContestTasteCatchChoiceAnswerObj _choiceAnswerObj;

	[SerializeField]
	private GameObject _resultObj;

	[SerializeField]
	private Image _leftScoreBack;

	[SerializeField]
	private Text _leftScoreText;

	[SerializeField]
	private SnsProfileImageLoader _leftProfile;

	[SerializeField]
	private Text _leftLevText;

	[SerializeField]
	private Text _leftNameText;

	[SerializeField]
	private Image _rightScoreBack;

	[SerializeField]
	private Text _rightScoreText;

	[SerializeField]
	private SnsProfileImageLoader _rightProfile;

	[SerializeField]
	private Text _rightLevText;

	[SerializeField]
	private Text _rightNameText;

	[SerializeField]
	private GameObject _successObj;

	[SerializeField]
	private GameObject _failObj;

	[SerializeField]
	private GameObject _moverObj;

	private Animator _bgAnimator;

	private ContestEventQuizData quizData;

	private TasteCatchStagePrototype stageProto;

	private CEventInfo.EventQuizTypeInfo eventInfo;

	private bool avatarWalking;

	private bool avatarStopping;

	/// <summary>
	/// Set by WaitUntilPose to the negated stop offset; nothing in this class reads it back.
	/// </summary>
	protected float needStopPositionZ;

	private bool selected;

	private bool leftSelect;

	/// <summary>
	/// Chosen at random each round in AvatarLoad; it decides which side holds the first server user
	/// and so which side is the correct pick.
	/// </summary>
	private bool leftWin;

	/// <summary>
	/// Points already shown in _PtCntText; ShowResultUI spawns one flying icon per point of
	/// difference from eventInfo.cnt, and each icon's arrival adds one.
	/// </summary>
	private int prevPtCnt;

	private CanvasGroup _resultObjGroup;

	private Dictionary<Gender, SingleModeDirectingPrototype> stageDirectingByGender = new Dictionary<Gender, SingleModeDirectingPrototype>();

	private Dictionary<Gender, AnimationClipHolder> idle = new Dictionary<Gender, AnimationClipHolder>();

	private Dictionary<Gender, Dictionary<string, EmotionAnimationClipInfo>> animInfoMapByGender = new Dictionary<Gender, Dictionary<string, EmotionAnimationClipInfo>>();

	/// <summary>
	/// Lane positions for avatar index 0 (left) and 1 (right); x and y are reused whenever the
	/// avatars are realigned, while z is set separately.
	/// </summary>
	private Vector3[] avatarFinalPosList = new Vector3[2]
	{
		new Vector3(0.25f, 0.02f, 0f),
		new Vector3(-0.25f, 0.02f, 0f)
	};

	/// <summary>
	/// Holds the deserialized members in the same order as quizData.users after AvatarLoad's swap,
	/// so index 0 is always the left side.
	/// </summary>
	private List<CContestGameRoom.Member> players = new List<CContestGameRoom.Member>();

	public QuizEventContestPanel()
	{
		_showStatusBar = false;
	}

	protected override void Awake()
	{
		base.Awake();
		_avatarContext.Init();
		// Routes the player's left/right pick into OnChoiceAnswer, which spends a ticket and
		// releases the wait in ProcessChoice.
		_choiceAnswerObj.OnChoiceHandler = OnChoiceAnswer;
		// Camera animation events carry JSON parameters that OnMultiCamAnimEventActivate parses to
		// switch cameras or start the stop pose.
		_multicamAnim.onEventActive.Add(OnMultiCamAnimEventActivate);
		_resultObjGroup = _resultObj.GetComponent<CanvasGroup>();
	}

	public override bool IsLogicalSubPanel()
	{
		return true;
	}

	protected override void OnDisappearStart()
	{
		base.OnDisappearStart();
		// Clears walk/stop flags and avatars as the panel starts leaving, so LateUpdate no longer
		// touches removed avatars.
		Fini();
	}

	protected override void OnDisappearFinish()
	{
		base.OnDisappearFinish();
		SoundManager.StopBgm();
	}

	public override void Dispose()
	{
		base.Dispose();
		_leftProfile.Dispose();
		_rightProfile.Dispose();
	}

	protected override void OnCovered(bool keepActivity)
	{
		base.OnCovered(keepActivity);
		// When the covering panel does not keep this one active, the avatars and music are dropped
		// and not restored here.
		if (!keepActivity)
		{
			_avatarContext.RemoveAvatarAll();
			SoundManager.StopBgm();
		}
	}

	public void Init(string eventId)
	{
		// Must be called before InitLazyLoad, which reads eventInfo for tickets, point count and
		// the reward icon.
		eventInfo = GameData.EventInfo.GetCurrentQuizEventInfo(eventId);
	}

	private void Fini()
	{
		avatarWalking = false;
		avatarStopping = false;
		_avatarContext.RemoveAvatarAll();
		UI.instance.UIBackEnd.SetActive(true);
	}

	private void LateUpdate()
	{
		// Runs after animation each frame, so the zero rotation overrides any turn the walk clip
		// applies; both indices 0 and 1 are assumed to exist.
		if (avatarWalking)
		{
			for (int i = 0; i < 2; i++)
			{
				LayeredAvatar avatar = _avatarContext.GetAvatar(i);
				avatar.transform.localEulerAngles = Vector3.zero;
			}
		}
		// While the stop clip plays, x is forced back to the lane each frame so the two avatars
		// cannot drift into each other; y and z stay as animated.
		if (avatarStopping)
		{
			for (int j = 0; j < 2; j++)
			{
				LayeredAvatar avatar = _avatarContext.GetAvatar(j);
				float x = avatarFinalPosList[j].x;
				avatar.transform.localPosition = new Vector3(x, avatar.transform.localPosition.y, avatar.transform.localPosition.z);
				avatar.ResetJiggleBones();
			}
		}
	}

	private void Init()
	{
		avatarWalking = false;
		avatarStopping = false;
		// Uses the animator created in InitBackground, so that call has to come first.
		_bgAnimator.gameObject.SetActive(true);
		_multicamAnim.gameObject.SetActive(false);
		_backCamera.clearFlags = CameraClearFlags.SolidColor;
		_backCamera.transform.localPosition = new Vector3(0f, 10f, 50f);
		animInfoMapByGender.Clear();
		// Both gender maps are recreated empty here; later rounds reuse them, so LoadAnimByName
		// skips clips already loaded.
		animInfoMapByGender[Gender.w] = new Dictionary<string, EmotionAnimationClipInfo>();
		animInfoMapByGender[Gender.m] = new Dictionary<string, EmotionAnimationClipInfo>();
		UI.instance.UIBackEnd.SetActive(false);
	}

	public override void InitBackground()
	{
		base.InitBackground();
		// Int Random.Range excludes its upper bound, so this picks one of the stat values 0 to 7
		// to choose a random backdrop.
		CostumeStatType statType = (CostumeStatType)UnityEngine.Random.Range(0, 8);
		string bgName = Def.GetSingleModeDefinition(Gender.w).directing[statType].bg;
		_bgAnimator = _avatarContext.ShowBg(bgName, AvatarContext.BGType.Full3D).GetComponent<Animator>();
	}

	public void OnClickTicketPurchase()
	{
		ShowTicketPurchaseDlg(byEnoughMsg: false);
	}

	private void LoadAnimByName(Dictionary<string, EmotionAnimationClipInfo> animInfoMap, string name, string loadName = null)
	{
		// An existing entry wins, so calling this again for the same name neither reloads nor
		// replaces the clip.
		if (animInfoMap.ContainsKey(name))
		{
			return;
		}
		// Without loadName the asset is looked up under the key itself, for example "walk" loads
		// "walk.fbx".
		if (StringExtentions.IsNullOrEmpty(loadName))
		{
			loadName = name;
		}
		AnimationClipHolder animationClipHolder = ABManager.LoadAsset<AnimationClipHolder>(loadName + ".fbx");
		EmotionAnimationClipInfo emotionAnimationClipInfo = new EmotionAnimationClipInfo
		{
			clips = animationClipHolder.animationClips
		};
		animInfoMap[name] = emotionAnimationClipInfo;
	}

	private void LoadAnims()
	{
		// Loads the same set of keyed sequences for each of the two genders, since either
		// contestant may be of either gender.
		for (int i = 0; i < 2; i++)
		{
			Gender gender = (Gender)i;
			AnimationClipHolder holder;
			CNpcDefinition npcDefinition = Def.GetNpcDefinition(gender);
			CContestDefinition contestDefinition = Def.GetContestDefinition(gender);
			CTasteCatchDefinition tasteCatchDefinition = Def.GetTasteCatchDefinition(gender.ToString());
			// The stage for each gender comes from the server's tcMap, and its first stat score
			// selects the directing that names the walk and stop clips.
			TasteCatchStagePrototype tasteCatchStagePrototype = tasteCatchDefinition.tasteCatchs[quizData.tcMap[gender]];
			CostumeStatType key = tasteCatchStagePrototype.statScore[0];
			SingleModeDirectingPrototype singleModeDirectingPrototype = Def.GetSingleModeDefinition(gender).directing[key];
			Dictionary<string, EmotionAnimationClipInfo> animInfoMap = animInfoMapByGender[gender];
			NpcAniPrototype npcAniPrototype = npcDefinition.npcAnis[contestDefinition.anim.winningAnim];
			npcAniPrototype.GetAnimSequence(out holder, ref animInfoMap, "winning", true);
			npcAniPrototype = npcDefinition.npcAnis[contestDefinition.anim.losingAnim];
			npcAniPrototype.GetAnimSequence(out holder, ref animInfoMap, "losing", true);
			npcAniPrototype = npcDefinition.npcAnis[contestDefinition.anim.winnerCeremonyAnim];
			npcAniPrototype.GetAnimSequence(out holder, ref animInfoMap, "winnerCeremony", true);
			npcAniPrototype = npcDefinition.npcAnis[contestDefinition.anim.resultHappyAnim];
			npcAniPrototype.GetAnimSequence(out holder, ref animInfoMap, "resultHappy", true);
			npcAniPrototype = npcDefinition.npcAnis[contestDefinition.anim.resultSadAnim];
			npcAniPrototype.GetAnimSequence(out holder, ref animInfoMap, "resultSad", true);
			npcAniPrototype = npcDefinition.npcAnis[tasteCatchStagePrototype.npcAnis[0]];
			npcAniPrototype.GetAnimSequence(out holder, ref animInfoMap, "action0", true);
			npcAniPrototype = npcDefinition.npcAnis[tasteCatchStagePrototype.npcAnis[1]];
			npcAniPrototype.GetAnimSequence(out holder, ref animInfoMap, "action1", true);
			// The walk key loads the looping variant, e.g. a contestAni of "X" loads "X_Loop.fbx"
			// for "walk" and "X.fbx" for "stop".
			LoadAnimByName(animInfoMap, "walk", singleModeDirectingPrototype.contestAni + "_Loop");
			LoadAnimByName(animInfoMap, "stop", singleModeDirectingPrototype.contestAni);
		}
		// Idle clips are loaded per gender and used as the first clip in InitAvatars.
		idle[Gender.w] = ABManager.LoadAsset<AnimationClipHolder>("a_stand01.fbx");
		idle[Gender.m] = ABManager.LoadAsset<AnimationClipHolder>("a_m_cut_09.fbx");
	}

	private AvatarDataHolder GetAvatarDataHolder(CContestGameRoom.Member member)
	{
		AvatarDataHolder avatarDataHolder = null;
		if (member.isNPC)
		{
			// NPC costumes come from a text asset named by the key and a two-digit index, e.g. key
			// "k" with index 3 gives "k_03".
			TextAsset textAsset = ABManager.LoadAsset(string.Format("{0}_{1:00}", member.tcKey, member.npcIndex), typeof(TextAsset)) as TextAsset;
			NPCCostumeInfo npcCostume = JsonMapper.Deserialize<NPCCostumeInfo>(textAsset.text);
			avatarDataHolder = AvatarDataHolder.Make(npcCostume);
		}
		else
		{
			// Players are built straight from their member data instead of a stored costume asset.
			avatarDataHolder = AvatarDataHolder.Make(member, "stand");
		}
		return avatarDataHolder;
	}

	protected override IEnumerator InitLazyLoad(bool appearing)
	{
		Init();
		// Counters are filled from eventInfo before the first round, and prevPtCnt is synced so no
		// icons fly for points earned earlier.
		_ticketCntText.text = eventInfo.GetTicket().ToString();
		_PtCntText.text = eventInfo.cnt + ST.Get("unit_ea");
		Texture assetNow = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, Def.eventDefinition.quizRewards[eventInfo.eventId].ptIcon);
		_moverObj.GetComponent<RawImage>().texture = assetNow;
		_ptIcon.texture = assetNow;
		_moverObj.SetActive(value: false);
		_conceptCanvasGroup.alpha = 0f;
		_resultObj.SetActive(value: false);
		prevPtCnt = eventInfo.cnt;
		// StartRound does not finish until its avatars are loaded, so lazy loading only completes
		// once the first round is on screen.
		yield return StartRound();
	}

	protected override IEnumerator OnLazyLoadDone()
	{
		yield return base.OnLazyLoadDone();
	}

	private IEnumerator StartRound()
	{
		WaitFrameYieldable waitFrameYieldable = new WaitFrameYieldable();
		// The coroutine parks on waitFrameYieldable until the server reply arrives; quizData is
		// only valid after that.
		new QuizEventContestDataGet().Send(delegate(QuizEventContestDataGet.ReceiveData d)
		{
			quizData = d.quizData;
			waitFrameYieldable.SetDone();
		});
		yield return waitFrameYieldable;
		DateTime serverLocalDateTime = Util.GetServerLocalDateTime(quizData.dt);
		_questionText.text = string.Format(ST.Get("quizEventQuestionFormat"), serverLocalDateTime.Month, serverLocalDateTime.Day, ST.Get("contest"));
		CTasteCatchDefinition tasteProto = Def.GetTasteCatchDefinition(GameData.Character.gender.ToString());
		// The stage and music follow the player's own gender entry in tcMap, while each avatar's
		// directing uses this stage's first stat.
		stageProto = tasteProto.tasteCatchs[quizData.tcMap[GameData.Character.gender]];
		SoundManager.PlayBgm(stageProto.statScore[0], true);
		CostumeStatType statOfStage = stageProto.statScore[0];
		for (int i = 0; i < 2; i++)
		{
			Gender key = (Gender)i;
			stageDirectingByGender[key] = Def.GetSingleModeDefinition(key).directing[statOfStage];
		}
		// Must run after quizData and before InitAvatars, which hands the per-gender maps to the
		// animation controllers.
		LoadAnims();
		_multicamAnim.gameObject.SetActive(value: false);
		yield return AvatarLoad();
		_resultObj.SetActive(value: false);
		InitAvatars();
		_contestConceptText.text = ST.GetContestTitle(quizData.tcMap[Gender.w]);
		// The concept banner and the choice flow run as separate coroutines, so the banner fades
		// while avatars start walking.
		StartCoroutine(ShowConceptAndHide());
		StartCoroutine(ProcessChoice());
	}

	private IEnumerator ShowConceptAndHide()
	{
		_conceptCanvasGroup.alpha = 1f;
		// Holds the banner fully visible for 1.5 s, then fades alpha from 1 to 0 over 0.5 s.
		yield return new WaitForSeconds(1.5f);
		Util.RollUp(this, 0.5f, 1f, 0f, delegate(float f)
		{
			_conceptCanvasGroup.alpha = f;
		});
	}

	private IEnumerator AvatarLoad()
	{
		_avatarContext.RemoveAvatarAll();
		List<AvatarDataHolder> holders = new List<AvatarDataHolder>();
		// Random.Range(0, 2) yields 0 or 1, so each side wins half the time; on a loss for the
		// left the two users are swapped, and because OnChoiceAnswer reports isLeft == leftWin as
		// correct, the first user from the server is always the correct pick.
		leftWin = UnityEngine.Random.Range(0, 2) == 0;
		if (!leftWin)
		{
			ContestEventQuizData.ContestUserInfo value = quizData.users[0];
			quizData.users[0] = quizData.users[1];
			quizData.users[1] = value;
		}
		players.Clear();
		for (int i = 0; i < 2; i++)
		{
			CContestGameRoom.Member member = JsonMapper.Deserialize<CContestGameRoom.Member>(quizData.users[i].chJson);
			players.Add(member);
			AvatarDataHolder avatarDataHolder = GetAvatarDataHolder(member);
			holders.Add(avatarDataHolder);
		}
		// Avatar indices follow holders order, so index 0 is players[0] on the left.
		yield return _avatarContext.AddAvatar(holders, false);
	}

	private IEnumerator ProcessChoice()
	{
		// Hidden until both avatars reach their pose, so no pick can be made mid-walk.
		_choiceAnswerObj.Hide();
		yield return AppearBothAvatar();
		PlayCameraWork();
		yield return WaitUntilPose();
		_choiceAnswerObj.Reset(0f, resetClockTime: true);
		selected = false;
		// Blocks until the QuizEventSelect reply sets selected in OnChoiceAnswer.
		yield return Util.WaitForSignal(() => selected);
		yield return ShowResultUI();
	}

	private IEnumerator ShowResultUI()
	{
		// Index 0 is the left avatar, so leftWin true maps winner 0 and loser 1, otherwise the
		// reverse.
		StartCoroutine(AnimateWinLose(leftWin ? 0 : 1, leftWin ? 1 : 0));
		_resultObj.SetActive(value: true);
		for (int side = 0; side < 2; side++)
		{
			CContestGameRoom.Member member = players[side];
			if (member.profileImageInfo.HasValue)
			{
				SnsProfileImageLoader snsProfileImageLoader = ((side != 0) ? _rightProfile : _leftProfile);
				snsProfileImageLoader.InitWithProfileImageInfo(member.ownerId, member.profileImageInfo.Value);
			}
		}
		// The winning side's score back gets the highlight color and the losing side gets grey.
		_leftScoreBack.color = (leftWin ? new Color32(byte.MaxValue, 121, 184, byte.MaxValue) : new Color32(128, 128, 128, byte.MaxValue));
		_rightScoreBack.color = ((!leftWin) ? new Color32(byte.MaxValue, 121, 184, byte.MaxValue) : new Color32(128, 128, 128, byte.MaxValue));
		_leftScoreText.text = quizData.users[0].vote + ST.Get("unit_fan");
		_rightScoreText.text = quizData.users[1].vote + ST.Get("unit_fan");
		_leftNameText.text = (players[0].isNPC ? players[0].name : players[0].ownerName);
		_rightNameText.text = (players[1].isNPC ? players[1].name : players[1].ownerName);
		_leftLevText.text = "Lv." + players[0].lev;
		_rightLevText.text = "Lv." + players[1].lev;
		// Exactly one of the two markers shows: success when the picked side matches the winning
		// side.
		_successObj.SetActive(leftSelect == leftWin);
		_failObj.SetActive(leftSelect != leftWin);
		yield return Util.RollUp(this, 0.5f, 0f, 1f, delegate(float v)
		{
			_resultObjGroup.alpha = v;
		});
		// For example cnt 12 and prevPtCnt 10 spawn two icons 0.1 s apart; zero or a negative
		// difference spawns none.
		int getPtCnt = eventInfo.cnt - prevPtCnt;
		for (int i = 0; i < getPtCnt; i++)
		{
			GameObject mover = ObjectPool.SpawnChild(_moverObj.transform.parent.gameObject, _moverObj);
			movePtIcon(mover);
			yield return new WaitForSeconds(0.1f);
		}
		// Starts the next round without waiting for icons still in flight; their completion
		// callbacks keep updating the counter.
		StartCoroutine(StartRound());
	}

	private void movePtIcon(GameObject mover)
	{
		mover.SetActive(value: true);
		// Each icon travels from the success marker to the point icon over 1.2 s with exponential
		// ease-in, then returns to the pool and bumps the shown count by one.
		Util.RollUp(this, 1.2f, _successObj.transform.position, _ptIcon.transform.position, delegate(Vector3 v)
		{
			mover.transform.position = v;
		}, null, Util.ExpoEaseIn, delegate
		{
			ObjectPool.Unspawn(mover);
			prevPtCnt++;
			_PtCntText.text = prevPtCnt + ST.Get("unit_ea");
		});
	}

	public void SetAvatarVisible(bool isVisible)
	{
		_avatarContext.SetAllAvatarVisible(isVisible);
	}

	private void InitAvatars()
	{
		List<LayeredAvatar> avatars = new List<LayeredAvatar>
		{
			_avatarContext.GetAvatar(0),
			_avatarContext.GetAvatar(1)
		};
		foreach (LayeredAvatar item in avatars)
		{
			// Gender value 0 is set back to z -0.4 and the other to 0; AppearBothAvatar later
			// replaces z with the walk start.
			item.transform.localPosition = new Vector3(item.transform.localPosition.x, item.transform.localPosition.y, (item.gender != 0) ? 0f : (-0.4f));
			EmotionAnimationController emotionAnimationController = item.EmotionAnimationController;
			// The controller gets the gender's idle clip plus the named sequences loaded in
			// LoadAnims.
			emotionAnimationController.Init(idle[item.gender].animationClips[0], animInfoMapByGender[item.gender]);
		}
	}

	private void PlayCameraWork()
	{
		_multicamAnim.gameObject.SetActive(value: true);
		// Camera speed is taken from the directing of Gender.w only, so both contestants share one
		// camera pace.
		float camAniSpeed = Def.animDefinition.walkSpeed[stageDirectingByGender[Gender.w].walkingAni].camAniSpeed;
		_multicamAnim.CrossFadeAnim("mainCamFlow", camAniSpeed);
		_bgAnimator.CrossFade("main", 0.1f);
	}

	private IEnumerator AppearBothAvatar()
	{
		LayeredAvatar leftAvatar = _avatarContext.GetAvatar(0);
		LayeredAvatar rightAvatar = _avatarContext.GetAvatar(1);
		leftAvatar.gameObject.SetActive(value: true);
		rightAvatar.gameObject.SetActive(value: true);
		leftAvatar.SetFacialExpression("default");
		// Both applies are started before waiting, so they load in parallel.
		AsyncRequest<bool> ar1 = leftAvatar.Apply(false);
		rightAvatar.SetFacialExpression("default");
		AsyncRequest<bool> ar2 = rightAvatar.Apply(false);
		// Both avatars start on their lane x and y at z -7 and face forward.
		leftAvatar.transform.localPosition = new Vector3(avatarFinalPosList[0].x, avatarFinalPosList[0].y, -7f);
		leftAvatar.gameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
		rightAvatar.transform.localPosition = new Vector3(avatarFinalPosList[1].x, avatarFinalPosList[1].y, -7f);
		rightAvatar.gameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
		while (!ar1.isDone || !ar2.isDone)
		{
			yield return 0;
		}
		_multicamAnim.forGender = leftAvatar.gender;
		_multicamAnim.targets.Clear();
		_multicamAnim.targets.Add(leftAvatar.transform);
		_multicamAnim.targets.Add(rightAvatar.transform);
		// One extra frame passes after camera targets are set before the walk loop starts.
		yield return 0;
		leftAvatar.EmotionAnimationController.Play("walk", 0f, isLoop: true, forceApply: false);
		rightAvatar.EmotionAnimationController.Play("walk", 0f, isLoop: true, forceApply: false);
		avatarWalking = true;
	}

	private IEnumerator WaitUntilPose()
	{
		LayeredAvatar leftAvatar = _avatarContext.GetAvatar(0);
		// Uses the slower-stopping and the larger offset of the two genders, and the shorter stop
		// clip, so both avatars can share one trigger point.
		float stopSpeed = Mathf.Max(Def.animDefinition.walkSpeed[stageDirectingByGender[Gender.w].walkingAni].stop, Def.animDefinition.walkSpeed[stageDirectingByGender[Gender.m].walkingAni].stop);
		float duration = Mathf.Min(animInfoMapByGender[Gender.w]["stop"].clips[0].length, animInfoMapByGender[Gender.m]["stop"].clips[0].length);
		float needStopDistOffset = Mathf.Max(Def.animDefinition.walkSpeed[stageDirectingByGender[Gender.w].walkingAni].fsDistOffset, Def.animDefinition.walkSpeed[stageDirectingByGender[Gender.m].walkingAni].fsDistOffset);
		needStopPositionZ = 0f - needStopDistOffset;
		// For example stop speed 2, clip length 1.5 and offset 0.5 give 3.5, so the stop begins
		// once the left avatar's z passes -3.5.
		float needStopDist = stopSpeed * duration + needStopDistOffset;
		while (true)
		{
			// Only the left avatar is polled; the right one is aligned to its z when the pose
			// starts.
			if (leftAvatar.transform.localPosition.z > 0f - needStopDist)
			{
				// Forces a cut among the cameras in this JSON list before the stop pose begins.
				DoProcessCEvent("[3, 10, 11]");
				StartCoroutine(_DoProcessSetPoseMainAvatar());
				break;
			}
			yield return 0;
		}
	}

	private IEnumerator AnimateWinLose(int winAvatarIndex, int loseAvatarIndex)
	{
		LayeredAvatar winAvatar = _avatarContext.GetAvatar(winAvatarIndex);
		LayeredAvatar loseAvatar = _avatarContext.GetAvatar(loseAvatarIndex);
		Vector3 winAvatarStartEuler = winAvatar.transform.localEulerAngles;
		// A yaw of 180 or more lerps up to 359.9 instead of back to 0, so e.g. 350 turns 9.9
		// degrees rather than 350; the end callback then snaps both to exact zero.
		Vector3 winAvatarEndEuler = ((winAvatarStartEuler.y >= 180f) ? new Vector3(0f, 359.9f, 0f) : Vector3.zero);
		Vector3 loseAvatarStartEuler = loseAvatar.transform.localEulerAngles;
		Vector3 loseAvatarEndEuler = ((loseAvatarStartEuler.y >= 180f) ? new Vector3(0f, 359.9f, 0f) : Vector3.zero);
		Util.RollUp(this, 0.3f, 0f, 1f, delegate(float f)
		{
			winAvatar.transform.localEulerAngles = Vector3.Lerp(winAvatarStartEuler, winAvatarEndEuler, f);
			loseAvatar.transform.localEulerAngles = Vector3.Lerp(loseAvatarStartEuler, loseAvatarEndEuler, f);
		}, null, null, delegate
		{
			winAvatar.transform.localEulerAngles = Vector3.zero;
			loseAvatar.transform.localEulerAngles = Vector3.zero;
			winAvatar.ResetJiggleBones();
			loseAvatar.ResetJiggleBones();
		});
		float maxAnimLength = 3f;
		float longAnimLength = 0f;
		EmotionAnimationController emotionAnimationController = winAvatar.EmotionAnimationController;
		longAnimLength = Mathf.Max(emotionAnimationController.Play("winning0"), longAnimLength);
		emotionAnimationController = loseAvatar.EmotionAnimationController;
		longAnimLength = Mathf.Max(emotionAnimationController.Play("losing0"), longAnimLength);
		// Waits for the longer of the two clips, capped at 3 s.
		yield return new WaitForSeconds(Mathf.Min(maxAnimLength, longAnimLength));
	}

	private IEnumerator _DoProcessSetPoseMainAvatar()
	{
		LayeredAvatar leftAvatar = _avatarContext.GetAvatar(0);
		LayeredAvatar rightAvatar = _avatarContext.GetAvatar(1);
		// Puts the right avatar at the left avatar's z so both stop side by side.
		SetAvatarZPosIdentical(leftAvatar, rightAvatar);
		EmotionAnimationController ec = leftAvatar.EmotionAnimationController;
		float stopTime = ec.Play("stop");
		ec = rightAvatar.EmotionAnimationController;
		ec.Play("stop");
		avatarStopping = true;
		// While the stop clip plays, LateUpdate pins both avatars' x; the flags clear 0.1 s before
		// the clip ends.
		yield return new WaitForSeconds(stopTime - 0.1f);
		avatarStopping = false;
		avatarWalking = false;
		ec = leftAvatar.EmotionAnimationController;
		float length = ec.Play("action00");
		// A non-positive length means no clip played, so the avatar falls back to idle.
		if (length <= 0f)
		{
			ec.AnimIdle();
		}
		ec = rightAvatar.EmotionAnimationController;
		length = ec.Play("action10");
		if (length <= 0f)
		{
			ec.AnimIdle();
		}
		yield return null;
	}

	private void OnChoiceAnswer(bool isLeft)
	{
		// Only with at least one ticket is the pick sent; dragging is disabled so a second pick
		// cannot be sent while the reply is pending.
		if (0 < eventInfo.GetTicket())
		{
			_choiceAnswerObj.SetDragAvailable(value: false);
			new QuizEventSelect(eventInfo.eventId, isLeft == leftWin).Send(delegate(QuizEventSelect.ReceiveData d)
			{
				selected = true;
				leftSelect = isLeft;
				_ticketCntText.text = eventInfo.GetTicket().ToString();
			});
			SoundManager.PlayOneShot("TasteCatchRightAnswer");
		}
		else
		{
			// Without tickets the purchase dialog opens and the choice control is reset so the
			// player can pick again.
			ShowTicketPurchaseDlg(byEnoughMsg: true);
			_choiceAnswerObj.Reset(0f, resetClockTime: true);
		}
	}

	private void ShowTicketPurchaseDlg(bool byEnoughMsg)
	{
		UI.Appear(delegate(QuizEventTicketPurchaseDialog p)
		{
			p.Init(eventInfo.eventId, Def.eventDefinition.quizRewards[eventInfo.eventId], byEnoughMsg, this);
		}, delegate(QuizEventTicketPurchaseDialog p)
		{
			// Runs when the dialog closes, refreshing the ticket count in case tickets were
			// bought.
			_ticketCntText.text = eventInfo.GetTicket().ToString();
		});
	}

	private void OnMultiCamAnimEventActivate(string param)
	{
		// The parameter is a JSON object; each key is handled independently, and unknown keys are
		// ignored.
		Dictionary<string, string> events = JsonMapper.Deserialize<Dictionary<string, string>>(param);
		foreach (KeyValuePair<string, string> item in events)
		{
			switch (item.Key)
			{
			case "cr":
				// Random.Range(0, 2) is 0 or 1, so a "cr" event switches camera half the time.
				if (UnityEngine.Random.Range(0, 2) % 2 == 0)
				{
					DoProcessCEvent(item.Value);
				}
				break;
			case "c":
				DoProcessCEvent(item.Value);
				break;
			case "setPose":
				StartCoroutine(_DoProcessSetPoseMainAvatar());
				break;
			}
		}
	}

	private void DoProcessCEvent(string param)
	{
		List<int> cameraNumbers = JsonMapper.Deserialize<List<int>>(param);
		Camera curCamera = _multicamAnim.GetCurCamera();
		if (curCamera != null && 1 < cameraNumbers.Count)
		{
			// Camera parents are named "Camera" plus a number, so Substring(6) yields its digits,
			// e.g. "Camera010" gives 10.
			int curCameraNumber = int.Parse(curCamera.transform.parent.name.Substring(6));
			// The current camera is removed only when at least two candidates exist, so e.g. [3,
			// 10, 11] while on 10 picks from 3 or 11, while a single entry stays selectable.
			cameraNumbers.Remove(curCameraNumber);
		}
		// The number is padded to three digits to rebuild the object name, e.g. 3 becomes
		// "Camera003".
		_multicamAnim.SetActiveCamearaByName(string.Format("Camera{0:000}", cameraNumbers.GetRandom()));
		// Avatar rendering and both avatars' eyes follow the newly active camera.
		_avatarContext.avatarCamera = _multicamAnim.GetCurCamera();
		LayeredAvatar leftAvatar = _avatarContext.GetAvatar(0);
		LayeredAvatar rightAvatar = _avatarContext.GetAvatar(1);
		leftAvatar.SetEyeLookAtTarget(_multicamAnim.GetCurCamera().transform);
		rightAvatar.SetEyeLookAtTarget(_multicamAnim.GetCurCamera().transform);
		SetAvatarZPosIdentical(leftAvatar, rightAvatar);
	}

	private void SetAvatarZPosIdentical(LayeredAvatar leftAvatar, LayeredAvatar rightAvatar)
	{
		leftAvatar.transform.localPosition = new Vector3(avatarFinalPosList[0].x, avatarFinalPosList[0].y, leftAvatar.transform.localPosition.z);
		// The right avatar deliberately takes the left avatar's z, so both stand on one line
		// across their lanes.
		rightAvatar.transform.localPosition = new Vector3(avatarFinalPosList[1].x, avatarFinalPosList[1].y, leftAvatar.transform.localPosition.z);
	}
}
