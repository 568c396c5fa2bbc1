/*
 * Shows the outcome of a single-mode stage, where a score of 0 means failure. Init stores the
 * score and the server reply, picks the NPC reaction for that score and hides every result widget.
 * _ProcessNpcAni then stages the avatars, background and camera, plays an optional voice line,
 * animates the stars and fades in the bag UI. On a failure the buttons fade in at the end of that
 * sequence. On a success the reward panel opens instead, and the buttons appear later in
 * OnUncoverStart. Every navigation handler first passes CheckUpPackShoppingBag, so leaving is
 * refused until the buttons are active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class SingleModeStageResultPanel : SingleModeStagePanelBase {

	[SerializeField]
	private Text _labelNpcTalk;
	[SerializeField]
	private UIStageStars _scoreStars;
	[SerializeField]
	private GameObject _successMark;
	[SerializeField]
	private GameObject _failMark;
	[SerializeField]
	private GameObject _scoreObj;
	[SerializeField]
	private GameObject _UIObj;
	[SerializeField]
	private GameObject _buttonsObj;
	[SerializeField]
	private GameObject _gotoBestDresserUIObj;
	[SerializeField]
	private ShoppingBag _shoppingBag;
	
	[SerializeField]
	public Button _btnRetryStage;
	[SerializeField]
	public Button _btnSelectStage;
	[SerializeField]
	public Button _btnNextStage;

	/// <summary>
	/// Stage result: 0 counts as failure throughout this panel, while 1, 2 and 3 pick the matching
	/// NPC reaction and also set how many stars are animated.
	/// </summary>
	private int score;
	/// <summary>
	/// Server reply to the stage clear; only its rewards are read, by OpenShoppingBag.
	/// </summary>
	private Packet.SingleModeStageClear.ReceiveData r;

	/// <summary>
	/// Fade handles fetched in Awake; each of the three objects needs a CanvasGroup or the alpha
	/// roll-ups below have nothing to drive.
	/// </summary>
	private CanvasGroup _buttonsObjGroup;
	private CanvasGroup _scoreObjGroup;
	private CanvasGroup _UIObjGroup;

	public SingleModeStageResultPanel() {
		_showStatusBar = false;
	}

	public override bool IsLogicalSubPanel() { return true; }
	
	protected override void Awake()
	{
		base.Awake();

		_buttonsObjGroup = _buttonsObj.GetComponent<CanvasGroup>();
		_scoreObjGroup = _scoreObj.GetComponent<CanvasGroup>();
		_UIObjGroup = _UIObj.GetComponent<CanvasGroup>();
	}

	/// <summary>
	/// Always returns true without calling base or the action, so a back press triggers no
	/// navigation from this panel.
	/// </summary>
	public override bool OnHardwareBack(System.Action action = null)
	{
		return true;
	}

	protected override void OnAppearFinish() { base.OnAppearFinish(); }
	
	/// <summary>
	/// Does not call base; it only reports the cover event to the tutorial manager, for example
	/// when the reward panel opens on top after a success.
	/// </summary>
	protected override void OnCovered(bool keepActivity) {

		TutorialManager.Instance.OnPanelEventFired(this, PanelEventType.Covered);
	}

	/// <summary>
	/// When the panel on top goes away, the bag is shown opened and the buttons fade in over 0.25
	/// s; activating the buttons is what lets CheckUpPackShoppingBag pass from then on. The best
	/// dresser link appears only on failure.
	/// </summary>
	protected override void OnUncoverStart(bool fromOpaqueFullScreen) {

		base.OnUncoverStart(fromOpaqueFullScreen);
		
		_shoppingBag.SetState(ShoppingBag.State.Opened);
		
		_buttonsObj.SetActive(true);
		Util.RollUp(this, 0.25f, 0.0f, 1.0f, delegate(float v) {
			_buttonsObjGroup.alpha = v;
		});

		_gotoBestDresserUIObj.SetActive(score == 0);
	}
	
	// とりあえずのステージ選択
	public void OnClickSelectStage()
	{
		if(CheckUpPackShoppingBag())
		{
			// Go back to the stage list if it is in the stack, otherwise unwind to the stage enter
			// dialog.
			if( UI.IsExistPanelInStack<SingleModePanel>() )
			{
				UI.DisappearTo<SingleModePanel>();
			}
			else
			{
				// 最後のステージでも押せるようにするため
				UI.DisappearTo<SingleModeStageEnterDialog>();
			}
		}
	}

	public void OnClickRetry()
	{
		if(CheckUpPackShoppingBag())
		{
			UI.DisappearTo<SingleModeStagePanel>();
		}
	}

	/// <summary>
	/// Works out the following stage. Example: stage 4 gives stage 5; if stage 5 already has a
	/// score above 0, it moves to stage 1 of the next NPC. If that NPC index passes the chapter's
	/// npcCnt, it wraps to NPC 1 of the next chapter. If that chapter is not defined, a message is
	/// shown and nothing else happens.
	/// </summary>
	public void OnClickNextStage()
	{
		if(CheckUpPackShoppingBag())
		{
			int nextStageNum = stageNum + 1;
			int nextNcpIdx = npcIdx;
			if (nextStageNum == 5) 
			{
				if (GameData.Character.GetSingleModeGetScore(chapterIdx, nextNcpIdx, nextStageNum) > 0)
				{	//conceptItemがあるステージ(隠しステージ)はクリアしていなくても挑戦できるようにしておく
					nextStageNum = 1;
					nextNcpIdx += 1;
				}
			}
			bool isLastNpc = false;
			if (nextNcpIdx > Def.singleModeDefinition.chapters[chapterIdx].npcCnt) {
				nextNcpIdx = 1;
				isLastNpc = true;
			}

			int nextChapterIdx = isLastNpc ? chapterIdx + 1 : chapterIdx;
			bool isFinalStage = !Def.singleModeDefinition.chapters.ContainsKey(nextChapterIdx);
			if (isFinalStage) {
				UI.ShowMessageBoxST("FinalStageNoti");
				return;
			}
			
			// With the stage list in the stack, the target is handed over through
			// SetReservedNextStage. Otherwise the enter dialog is re-initialised for the target,
			// and the second callback opens the stage panel for it.
			if( UI.IsExistPanelInStack<SingleModePanel>() )
			{
				UI.DisappearTo<SingleModePanel>(delegate(SingleModePanel p) {
					p.SetReservedNextStage(nextChapterIdx, nextNcpIdx, nextStageNum);
				});
			}
			else 
			{
				// Looked up here so that both closures below capture the same prototype.
				SingleModeStagePrototype stage = Def.singleModeDefinition.GetStageInfo(nextChapterIdx, nextNcpIdx, nextStageNum);

				UI.DisappearTo<SingleModeStageEnterDialog>(delegate(SingleModeStageEnterDialog p) {
					p.Init(nextChapterIdx, nextNcpIdx, nextStageNum, false);
				},
				delegate {
					UI.Appear<SingleModeStagePanel>(delegate(SingleModeStagePanel p) {
						p.Init(stage, nextChapterIdx, nextNcpIdx, nextStageNum);
					});
				});
			}
		}
	}

	/// <summary>
	/// Must run before the panel's coroutines: it fixes the NPC action that _ProcessNpcAni reads
	/// and hides all result widgets so they can be revealed in order. The next-stage button is
	/// hidden when IsNowSingleModeStage reports this stage.
	/// </summary>
	public void Init(SingleModeStagePrototype stage, int score, Packet.SingleModeStageClear.ReceiveData r, int chapterIdx, int npcIdx, int stageNum) {
		base.Init(stage, chapterIdx, npcIdx, stageNum);
		this.score = score;
		this.r = r;
		
		npcAction = Def.npcDefinition.npcActions[GetNpcActionId()];

		_scoreObj.SetActive(false);
		_UIObj.SetActive(false);
		_gotoBestDresserUIObj.SetActive(false);

		_successMark.SetActive(false);
		_failMark.SetActive(false);
		_buttonsObj.SetActive(false);

		_btnNextStage.gameObject.SetActive(!GameData.Character.IsNowSingleModeStage(chapterIdx, npcIdx, stageNum));
	}

	private bool appearing;

	/// <summary>
	/// Remembers whether the panel is appearing; the base lazy load and its completion step run
	/// only in that case.
	/// </summary>
	protected override IEnumerator InitLazyLoad(bool appearing)
	{
		this.appearing = appearing;
		if (appearing) {
			yield return base.InitLazyLoad(appearing);
		}
	}

	protected override IEnumerator OnLazyLoadDone()
	{
		if (appearing) {
			yield return base.OnLazyLoadDone();
		}
	}

	/// <summary>
	/// Score 1, 2 and 3 map to suc1, suc2 and suc3; any other value, including 0, maps to the fail
	/// reaction.
	/// </summary>
	string GetNpcActionId() {
		if (score == 1) {
			return stage.npcAction.suc1;
		} else if (score == 2) {
			return stage.npcAction.suc2;
		} else if (score == 3) {
			return stage.npcAction.suc3;
		}
		return stage.npcAction.fail;
	}

	/// <summary>
	/// Timeline: wait one frame and set up the avatars, the text, the background and the camera;
	/// after 0.5 s start the animations and the optional voice; after 1 s add the stars 0.3 s
	/// apart; after 1 s more fade in the bag UI over 0.25 s; then show the marks and play the
	/// sound.
	/// </summary>
	protected override IEnumerator _ProcessNpcAni() {
		yield return new WaitForEndOfFrame();
		
		// 今んとこ、スコアに応じてモーションは変わるようになったが、演出上は一緒で指定のみ
		NpcActionDirectingPrototype directing = Def.npcDefinition.npcActionDirecting[npcAction.actions[0].directing];
		List<string> animNamesChr = new List<string>();
		List<string> animNamesNpc = new List<string>();
		
		// Each visible character gets its first clip as the starting pose and is placed from the
		// directing data, using the my height when its gender casts to 0 and y otherwise. Its clip
		// names are collected for the PlaySeq call after the 0.5 s wait.
		if (directing.chr1.vis) {
			Dictionary<string, EmotionAnimationClipInfo> animClipsDicChr = null;
			List<AnimationClip> animClipsArrayChr = null;
			npcAction.GetAnimSequence(out animClipsArrayChr, out animClipsDicChr, "action", npcAction.actions[0].chr1);
			var avatar = GetAvatar(npcAction.actions[0].chr1);
			avatar.EmotionAnimationController.Init(animClipsArrayChr[0], animClipsDicChr);
			avatar.transform.localPosition = new Vector3(directing.chr1.x, (int)avatar.gender == 0 ? directing.chr1.my : directing.chr1.y, directing.chr1.z);
			avatar.transform.localEulerAngles = new Vector3(0, directing.chr1.aR, 0);
			foreach(KeyValuePair<string, EmotionAnimationClipInfo> pair in animClipsDicChr) {
				animNamesChr.Add(pair.Key);
			}
		}

		if (directing.chr2.vis) {
			Dictionary<string, EmotionAnimationClipInfo> animClipsDicNpc = null;
			List<AnimationClip> animClipsArrayNpc = null;
			npcAction.GetAnimSequence(out animClipsArrayNpc, out animClipsDicNpc, "action", npcAction.actions[0].chr2);
			var avatar = GetAvatar(npcAction.actions[0].chr2);
			avatar.EmotionAnimationController.Init(animClipsArrayNpc[0], animClipsDicNpc);
			avatar.transform.localPosition = new Vector3(directing.chr2.x, (int)avatar.gender == 0 ? directing.chr2.my : directing.chr2.y, directing.chr2.z);
			avatar.transform.localEulerAngles = new Vector3(0, directing.chr2.aR, 0);
			foreach(KeyValuePair<string, EmotionAnimationClipInfo> pair in animClipsDicNpc) {
				animNamesNpc.Add(pair.Key);
			}
		}

		NpcPrototype npcInfo = Def.npcDefinition.npcs[stage.npc];
		// Format arguments: {0} is the character name, {1} the NPC name for this stage, {2} the
		// account name.
		_labelNpcTalk.text = string.Format(ST.GetNpcActionsText(npcAction.actions[0].txt), GameData.Character.name, ST.GetNpcName(stage.npc, CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum), -1), GameData.Account.name);

		// The uv rect is looked up by background name and directing id. The blur layer gets alpha
		// blur / 100, so 40 gives 0.4; a value of 0 or below hides that layer.
		NpcBgRectAndBlurPrototype bgRectAndBlurInfo = Def.npcDefinition.npcBgs[_bgName][npcAction.actions[0].directing];
		if (PanelContext._bg.transform.Find( "bg" ) != null) {
			PanelContext._bg.transform.Find( "bg" ).GetComponent<RawImage>().uvRect = bgRectAndBlurInfo.GetUvRect();
		}
		if (PanelContext._bg.transform.Find( "blur" ) != null) {
			if (bgRectAndBlurInfo.blur > 0) {
				PanelContext._bg.transform.Find( "blur" ).gameObject.SetActive(true);
				PanelContext._bg.transform.Find( "blur" ).GetComponent<RawImage>().uvRect = bgRectAndBlurInfo.GetUvRect();
				UIHelper.SetGraphicAlpha(PanelContext._bg.transform.Find( "blur" ).GetComponent<RawImage>(), bgRectAndBlurInfo.blur / 100.0f);
			} else {
				PanelContext._bg.transform.Find( "blur" ).gameObject.SetActive(false);
			}
		}

		TargetCamera cam = _avatarContext.avatarCamera.GetComponent<TargetCamera>();
		cam.transform.localPosition = new Vector3(directing.cam.x, directing.cam.y, directing.cam.z);
		cam.targetHeight = directing.cam.tH;
		cam.targetHOffset = directing.cam.tW;
		_avatarContext.avatarCamera.fieldOfView = directing.cam.fov;
		// The target is cleared first, then set to chr1's avatar when tgt is 1 and to chr2's
		// avatar for any other value.
		cam.target = null;
		cam.target = GetAvatar(directing.cam.tgt == 1 ? npcAction.actions[0].chr1 : npcAction.actions[0].chr2).transform;
		
		// ボイス
		string voiceAssetName;
		// Name pattern is gender_stagePK_succ_NN with the score padded to two digits, so score 2
		// ends in _succ_02; a failure ends in _fail.
		if (score > 0)
		{
			voiceAssetName = string.Format("{0}_{1}_succ_{2:00}", GameData.Character.gender.ToString(), CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum), score);
		}
		else
		{
			voiceAssetName = string.Format("{0}_{1}_fail", GameData.Character.gender.ToString(), CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum));
		}

		yield return new WaitForSeconds(0.5f);

		if (directing.chr1.vis) {
			GetAvatar(npcAction.actions[0].chr1).EmotionAnimationController.PlaySeq(animNamesChr, Def.npcDefinition.npcAnis[npcAction.actions[0].ani1].type, 0.5f);
		}
		if (directing.chr2.vis) {
			GetAvatar(npcAction.actions[0].chr2).EmotionAnimationController.PlaySeq(animNamesNpc, Def.npcDefinition.npcAnis[npcAction.actions[0].ani2].type, 0.5f);
		}
		
		// ボイス
		int loadedVoiceChapter = Mathf.Max(
			(GameData.Character.gender == Gender.w) ? Def.generalDefinition.preloadVoiceChapter_w : Def.generalDefinition.preloadVoiceChapter_m,
			PlayerPrefs.GetInt("loadedVoiceChapter_" + GameData.Character.gender.ToString()));
		// The voice plays only when the chapter is at most the larger of the gender's preload
		// chapter and the saved PlayerPrefs value, and the name is in the sound list. The
		// coroutine waits for the asset bundle load before playing it.
		if (chapterIdx <= loadedVoiceChapter && Def.singleModeDefinition.soundList.Contains(voiceAssetName)) {
			WaitFrameYieldable yieldable = new WaitFrameYieldable();
			MonoSingleton<CachedAsset>.instance.AddRequest(AssetWhere.AssetBundle, voiceAssetName);
			MonoSingleton<CachedAsset>.instance.LoadAsync(delegate() {
				yieldable.SetDone();
			});
			yield return yieldable;
			AudioClip voice = MonoSingleton<CachedAsset>.instance.GetAsset<AudioClip>(AssetWhere.AssetBundle, voiceAssetName);
			SoundManager.PlayOneShot(voice);
		}

		// 星アニメ
		yield return new WaitForSeconds(1.0f);
		
		_scoreObj.SetActive(true);
		// Stars are reset to 0 before the group fades in over 0.1 s; ScoreStarAnimate raises the
		// count one star at a time.
		_scoreStars.score = 0;

		yield return Util.RollUp(this, 0.1f, 0.0f, 1.0f, delegate(float v) {
			_scoreObjGroup.alpha = v;
		});

		// Each star runs in its own coroutine, started 0.3 s apart, so their animations overlap;
		// with score 3 this loop takes 0.9 s.
		for (int i = 1; i <= score; ++i) {
			StartCoroutine(ScoreStarAnimate(i));
			yield return new WaitForSeconds(0.3f);
		}

		// バック開ける所
		yield return new WaitForSeconds(1.0f);
		
		_UIObj.SetActive(true);
		// On failure the bag is locked; on success it is enabled.
		if (score == 0) {
			_shoppingBag.SetState(ShoppingBag.State.Locked);
		} else {
			_shoppingBag.SetState(ShoppingBag.State.Enable);
		}

		yield return Util.RollUp(this, 0.25f, 0.0f, 1.0f, delegate(float v) {
			_UIObjGroup.alpha = v;
		});

		_successMark.SetActive(score > 0);
		_failMark.SetActive(score == 0);

		SoundManager.PlayOneShot(score > 0 ? "StageSuccess" : "StageFail");

		// On success the reward panel is opened and the buttons stay hidden until OnUncoverStart.
		// On failure the buttons fade in over 0.4 s right away and the delayed mission-complete
		// flag is cleared.
		bool openShoppingBagPanel = false;
		if (score > 0) {
			StartCoroutine(OpenShoppingBag());
			openShoppingBagPanel = true;
		}

		if(openShoppingBagPanel == false)
		{
			_buttonsObj.SetActive(true);
			Util.RollUp(this, 0.4f, 0.0f, 1.0f, delegate(float v) {
				_buttonsObjGroup.alpha = v;
			});

			_gotoBestDresserUIObj.SetActive(score == 0);

			OverlayIconManager.Instance.setDelayMissionCompleteShow = false;
		}
	}

	/// <summary>
	/// Raises the displayed star count to this index, then scales child index-1 from 10 down to 1
	/// over 0.3 s with easing. After that it starts a 1 s wobble that it does not wait for: sin
	/// over 0 to 4π gives two cycles, stretching x and squashing y by up to 10%.
	/// </summary>
	IEnumerator ScoreStarAnimate(int score) {
		_scoreStars.score = score;
		Transform starTransform = _scoreStars.transform.GetChild(score - 1);

		yield return Util.RollUp(this, 0.3f, 10.0f, 1.0f,
			delegate(float v) {
				starTransform.localScale = Vector3.one * v;
			},
			null,
			Util.EasedInOutValue);
	
		Util.RollUp(this, 1.0f, 0.0f, 4.0f * Mathf.PI, delegate(float v) {
			starTransform.localScale = new Vector3(
				1.0f + 0.1f * Mathf.Sin(v),
				1.0f - 0.1f * Mathf.Sin(v),
				1.0f);
		});
	}

	/// <summary>
	/// Shows the rewards from the server reply in a separate panel; this panel's buttons are
	/// activated afterwards only by OnUncoverStart.
	/// </summary>
	IEnumerator OpenShoppingBag() {
		// 戦利品の判定結果を表示
		UI.Appear<SimpleRewardGetPanel> (delegate(SimpleRewardGetPanel p) {
			p.Init (r.rewards, RewardFromType.Single, true);
		});
		yield return 0;
	}
	
	/// <summary>
	/// Gate used by every navigation handler. The buttons become active only after the failure
	/// reveal or in OnUncoverStart, so presses before then return false, with a message unless
	/// showMsgBox is false.
	/// </summary>
	public bool CheckUpPackShoppingBag(bool showMsgBox = true)
	{
		if(_buttonsObj.activeInHierarchy)
		{
			return true;
		}
		else
		{
			if(showMsgBox)
			{
				UI.ShowMessageBoxST("UnpackShoppingBagExist");
			}
			return false;
		}
	}

	/// <summary>
	/// Unwinds to the stage panel and then opens the my-bag fashion show panel for this stage. Its
	/// third callback requests the best dresser list for this stage and shows the result in a
	/// dialog.
	/// </summary>
	public void OnClickBestDresserBtn() 
	{
		if(CheckUpPackShoppingBag())
		{
			UI.DisappearTo<SingleModeStagePanel>(
				null,
				delegate() {
					UI.Appear<FashionShowMyBagPanel>(
						delegate (FashionShowMyBagPanel p) {
							p.Init(stage, chapterIdx, npcIdx, stageNum);
						},
						null,
						delegate (FashionShowMyBagPanel p) {
							new Packet.BestDresserListGet(chapterIdx, npcIdx, stageNum).Send(delegate(Packet.BestDresserListGet.ReceiveData d) {
								UI.Appear<BestDresserDialog>(delegate(BestDresserDialog p2) {
									p2.Init(npcIdx, stageNum, d.infos);
								});
							});
						}
					);
				}
			); 
		}
	}
}
