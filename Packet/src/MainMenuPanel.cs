/*
 * Drives the main lobby screen: it shows the player's avatar playing a lobby animation, the
 * account labels and profile image, the roulette countdown, helper alarm counts and a row of event
 * buttons, and opens other panels from its buttons. Lazy loading places the main avatar, then
 * OnLazyLoadDone wires the animation controllers and camera and may show auto popups. Uncovering
 * and the periodic update rerun the same refresh steps (roulette counter, event buttons, alarms,
 * notices). Tapping the avatar area fades the UI out, enables tac and lets horizontal drags rotate
 * the avatar; the show button or hardware back fades it back in.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Firebase.Analytics;
using System;
using System.Collections;
using System.Collections.Generic;

public class MainMenuPanel : PanelContext, IAvatarVisibleControllable
{
	[SerializeField]
	public AvatarContext _avatarContext;
	[SerializeField]
	private GameObject _attendEventBtn;
	[SerializeField]
	public Button _collectionBtn;
	[SerializeField]
	public NotiManager _notiManager;
	[SerializeField]
	private Text _labelCharacterName;
	[SerializeField]
	private Text _labelAccountName;
	[SerializeField]
	private Text _labelSnSName;
	[SerializeField]
	private GameObject _rouletteRemainTime;
	[SerializeField]
	private UGUIGrid _eventBtnListRoot;
	[SerializeField]
	private SnsProfileImageLoader _profileImage;
	[SerializeField]
	private GameObject _shopBtn;

	/// <summary>
	/// True while the UI is faded out; OnHardwareBack and OnEndDrag both depend on it.
	/// </summary>
	private bool isHideUI = false;
	/// <summary>
	/// Collected once in Awake, so event buttons spawned later are not in this array and
	/// UpdateEventBtn refreshes their alarm itself.
	/// </summary>
	private HelperAlarmContext[] _helperAlarms;

	TouchAvatarAnimController tac;
	
	EmotionAnimationController emc; 

	CanvasGroup groupUI;
	CanvasGroup groupHideBtn;

	/// <summary>
	/// Set in OnLazyLoadDone; PlayLobbyAnimation does nothing while it is still null.
	/// </summary>
	NpcAniPrototype lobbyNpcAni;
	
	/// <summary>
	/// Picture option and frame id from the last profile image load; UpdateProfileImageUrl compares
	/// against them to skip reloads when neither has changed.
	/// </summary>
	KakaoPicStatus profileStatus;
	string userFrameId;


	[SerializeField]
	private int uid = 1;

	[SerializeField]
	private string murl = string.Empty;

	/// <summary>
	/// The back press is consumed in both cases: with the UI hidden it only restores the UI,
	/// otherwise it asks for confirmation and quits when accepted.
	/// </summary>
	public override bool OnHardwareBack(System.Action action = null)
	{
		if (isHideUI)
		{
			OnClickShowUI();
			return true;
		}
		else
		{
            UI.ShowMessageBoxST("GameQuitConfirm", () =>
            {	
                Application.Quit();
            });
		}

		return true;
	}

	protected override void OnAppearFinish()
	{
		base.OnAppearFinish();

		// 끝났을때 확인. 짧은 간격으로 UI를 사라지게 하면 계속 나타나는 버그 확인.
		if (lastShowAutoPopup.IsNull() || (Util.SyncUtcNow - lastShowAutoPopup).TotalSeconds > 2)
		{
			// Skipped when an auto popup was shown within the last 2 seconds; e.g. a popup 1.5
			// seconds ago leaves the notices alone.
			_notiManager.CheckAndShowNotis();
		}
	}

	protected override void OnCovered(bool keepActivity)
	{
		base.OnCovered(keepActivity);

		// 갈때는 제거.
		if (!keepActivity)
		{
			// Avatars are kept when the covering panel keeps this one active; otherwise they are
			// freed, and InitLazyLoad re-adds the main avatar whenever slot 0 is empty.
			_avatarContext.RemoveAvatarAll();
		}
	}

	protected override void OnUncoverStart(bool fromOpaqueFullScreen)
	{
		base.OnUncoverStart(fromOpaqueFullScreen);

		// State may have changed while covered, so the roulette counter, event buttons, alarms and
		// profile image are refreshed before notices are checked.
		InitTimeCounters();
		UpdateEventBtn();
		UpdateAlarms();
		UpdateProfileImageUrl();

		UI.ShowStatusBar();
		_notiManager.CheckAndShowNotis();
	}

	protected override void OnDisappearFinish()
	{
		base.OnDisappearFinish();

		// 다음 씬이 다르면 이쪽에서 지워주자.
		_avatarContext.RemoveAvatarAll();
	}

    protected override void OnUncoverWithModal(PanelContext parentModalContext)
    {
        base.OnUncoverWithModal(parentModalContext);

        UpdateProfileImageUrl();
    }

	protected override void Awake()
	{
		base.Awake();

		_avatarContext.Init(0, false, 0, 0);

		_helperAlarms = GetComponentsInChildren<HelperAlarmContext>();

		// Both children must exist under these exact names, since Transform.Find returns null
		// otherwise; the unhide button stays inactive until OnClickAvatarArea shows it.
		groupUI = transform.Find("UIArea").GetComponent<CanvasGroup>();
		groupHideBtn = transform.Find("UnHideUIBtn").GetComponent<CanvasGroup>();

		groupHideBtn.gameObject.SetActive(false);
	}

	/// <summary>
	/// Same refresh as uncovering, without the profile image and status bar.
	/// </summary>
	protected override void UpdateUIPeriodically()
	{
		InitTimeCounters();
		UpdateEventBtn();
		UpdateAlarms();
		_notiManager.CheckAndShowNotis();
	}

	/// <summary>
	/// 1회 로직을 위한 예시용.
	/// </summary>
	/// <returns></returns>
	public override bool IsLogicalMasterPanel()
	{
		return true;
	}

	public void Init()
	{
		UI.instance.effectCanvas.Init();

		// The shop button is shown only when the session's service info enables it.
		_shopBtn.SetActive(MonoSingleton<Session>.instance.GetServiceInfo().IsShopEnabled());

		// App Resume
		InitTimeCounters();
		// Forced so the image loads even when the cached option and frame id already match.
		UpdateProfileImageUrl(true);
		UpdateAlarms();

		_bgName = Def.generalDefinition.mainBgName;
	}

	private void UpdateProfileImageUrl(bool force = false)
	{
		var currentStatus = GameData.GameSettings.KakaoPictureOption;
		if (force || currentStatus != profileStatus ||
			userFrameId != GameData.FrameId)
		{
			profileStatus = currentStatus;
			userFrameId = GameData.FrameId;
			_profileImage.InitWithTexture(GameData.AvatarIconManager.MyIconTexture, true, GameData.MyRanking, GameData.FrameId);
		}
	}

	private void UpdateAlarms()
	{
		if (!_helperAlarms.IsNullOrEmpty())
		{
			foreach (var alarm in _helperAlarms)
			{
				alarm.UpdateCnt();
			}
		}
	}

	public void OnClickMyBag()
	{
		// Captured before the panel opens so both callbacks use the same avatar; the second
		// callback passes it to RetainAvatar.
		var avatar = AvatarManager.MainAvatar;

		_notiManager.HideNotis();

		UI.Appear<MyBagPanel>(
			p =>
			{
				p.Init(avatar);
			},
			p =>
			{
				AvatarManager.RetainAvatar(avatar);
			}
			);
	}

	public void OnClickFamily()
	{
		_notiManager.HideNotis();
		// When family info must be fetched, the panel opens only inside the response callback,
		// after the received data is stored.
		if (FamilyManager.IsJoinFamily() && FamilyManager.NeedRecieveFamilyInfo())
		{
			new Packet.FamilyInfoGet(GameData.Account.fId).Send(d =>
			{
				FamilyManager.SetMyFamilyInfo(d.family, d.memberMap);
				UI.Appear<FamilyPanel>();
			});
		}
		else
		{
			UI.Appear<FamilyPanel>();
		}
	}

	public void OnClickMission()
	{
		_notiManager.HideNotis();
		UI.Appear<MissionPanel>(p => p.Init());
	}

	public void OnClickRanking()
	{
		_notiManager.HideNotis();
		UI.Appear<RankingPanel>();
	}

	public void OnClickShoping()
	{
		_notiManager.HideNotis();
		UI.Appear<ShoppingPanel>(p => p.Init(GA.PathIntoShop.ShopMain));
	}

	public void OnClickAudition()
	{
		_notiManager.HideNotis();
		UI.Appear<AuditionMainPanel>();
	}

	public void OnClickContest()
	{
		_notiManager.HideNotis();
		UI.Appear<ContestMainPanel>();
	}

	public void OnClickCF()
	{
		_notiManager.HideNotis();
		UI.Appear<PictorialMainPanel>();
	}

	public void OnClickFashionShow()
	{
		_notiManager.HideNotis();
		UI.Appear<SingleModePanel>();
	}

	public void OnClickCollection()
	{
		_notiManager.HideNotis();
		UI.Appear<CollectionPanel>();
	}
	
	public void OnClickEvent()
	{
		_notiManager.HideNotis();
		UI.Appear<EventListDialog>();
	}
	
	public void OnClickEnquete()
	{
		_notiManager.HideNotis();
		
		UI.Appear<EnqueteMainPanel>();
	}

	public void OnClickAttendEvent()
	{
		_notiManager.HideNotis();

		UI.Appear<AttendEventDialog>();
	}

	public void OnClickChangeCharacter()
	{
		// The TCP connection is closed before going back to character selection.
		TcpServer.Disconnect();
		UI.DisappearTo<CharacterSelectPanel>();
	}

	public void OnClickAvatarIcon()
	{
		_notiManager.HideNotis();

		UI.Appear<MyStatusDialog>();
	}

	/// <summary>
	/// Input stays blocked through the fades and is unblocked only when the unhide button's fade
	/// ends; the lobby sequence restarts, tac is disabled and IK look-at is turned back on.
	/// </summary>
	public void OnClickShowUI()
	{
		UI.BlockInput ();
		isHideUI = false;
		UI.ShowStatusBar();
		
		groupUI.gameObject.SetActive(true);
		
		Util.RollUp (this, 0.1f, 0, 1f, v => {
			groupUI.alpha = v;
		});
		
		Util.RollUp (this, 0.1f, 1f, 0f, v => {
			groupHideBtn.alpha = v;
		}, null, null, () => {
			groupHideBtn.gameObject.SetActive(false);
			UI.UnblockInput ();
		});
		
		tac.enabled = false;
		PlayLobbyAnimation();
		_avatarContext.GetAvatar(0).IKLookAt = true;
	}

	public void OnClickAvatarArea()
	{
		// A drag also ends in a click on this area; the flag from OnBeginDrag swallows that one
		// click so rotating the avatar does not toggle the UI.
		if (dragStart)
		{
			dragStart = false;
			return;
		}

		if (!isHideUI)
		{
			// Input is unblocked in the fade's final callback, after the UI object is deactivated,
			// the emc sequence stopped and tac enabled.
			UI.BlockInput ();
			isHideUI = true;
			UI.HideStatusBar();
			
			Util.RollUp (this, 0.1f, 1, 0f, v => {
				groupUI.alpha = v;
			}, null, null, () => {
				groupUI.gameObject.SetActive(false);
				emc.StopSeq();
				tac.enabled = true;
				UI.UnblockInput ();
			});
			
			groupHideBtn.gameObject.SetActive(true);
			Util.RollUp (this, 0.1f, 0f, 1f, v => {
				groupHideBtn.alpha = v;
			});
		}
	}

	bool dragStart = false;
	public void OnBeginDrag()
	{
		dragStart = true;
		// tac stays off during a drag and is re-enabled at the end only if the UI is hidden,
		// because it is kept disabled while the UI shows.
		tac.enabled = false;
	}

	public void OnEndDrag()
	{
		if (isHideUI)
		{
			tac.enabled = true;
		}
	}

	public void OnDrag(BaseEventData data)
	{
		var pointerData = (PointerEventData)data; 
		// Only drags that move more horizontally than vertically rotate the avatar.
		if (Mathf.Abs(pointerData.delta.x) > Mathf.Abs(pointerData.delta.y))
		{
			RotateAvatar(pointerData.delta.x * Time.deltaTime * 0.002f);
		}
	}

	private void RotateAvatar(float delta)
	{
		// Net turn is -delta.x * deltaTime * 20 degrees about Y: a 30-pixel drag in a 0.016 s
		// frame gives 30 * 0.016 * 0.002 = 0.00096, times 10000 = 9.6, so the avatar turns -9.6
		// degrees.
		_avatarContext.GetAvatar(0).transform.Rotate(new Vector3(0, -delta * 10000, 0));
	}

	public void OnClickRoulette()
	{
		_notiManager.HideNotis();

		// The roulette counter is re-evaluated in the second callback, after that panel.
		UI.Appear<RouletteGetPanel>(
			null, c=>
			{
				InitTimeCounters();
			});
	}

	protected override IEnumerator InitLazyLoad(bool appearing)
	{
		_labelSnSName.text = GameData.Account.id;
		_labelAccountName.text = GameData.Account.name;
		_labelCharacterName.text = GameData.Character.name;
		// The main avatar is added only when slot 0 is empty, after clearing leftovers;
		// MakeGameAvatar runs only when the panel is appearing.
		if (_avatarContext.GetAvatar(0) == null)
		{
			_avatarContext.RemoveAvatarAll();
			
			yield return _avatarContext.AddAvatar(AvatarManager.MainAvatar, false);
		}


		if (appearing)
		{
			yield return MonoSingleton<AvatarManager>.instance.MakeGameAvatar();
		}
	}

	protected override IEnumerator OnLazyLoadDone()
	{
		yield return base.OnLazyLoadDone();
		
		Vector3 myPos = Vector3.zero;

		LayeredAvatar avatarMe = _avatarContext.GetAvatar(0);
		
		// The avatar is placed at its context's origin, and its jiggle bones are reset after the
		// move.
		avatarMe.transform.localPosition = myPos;
		avatarMe.ResetJiggleBones();

		tac = avatarMe.GetComponent<TouchAvatarAnimController>();
		tac.cam = _avatarContext.avatarCamera;

		// The lobby animation is picked by gender (w_lobby or m_lobby), its sequence under the
		// "action" name is merged into tac's animation map, and emc is then initialised with that
		// map.
		var animInfoMap = tac.GetAnimInfoMap();

		emc = avatarMe.EmotionAnimationController;

		var idle = emc.getIdle();
		var animName = avatarMe.gender == Gender.w ? "w_lobby" : "m_lobby";
		AnimationClipHolder mainIdle = null;
		lobbyNpcAni = Def.npcDefinition.npcAnis[animName];
		lobbyNpcAni.GetAnimSequence(out mainIdle, ref animInfoMap, "action", true);

		emc.Init(idle, animInfoMap);
		PlayLobbyAnimation();
		tac.enabled = false;

		if (_avatarContext.GetAvatar(0).gender == Gender.w)
		{
			// Camera position depends on gender: w uses y 1.16 and z 17.5, any other gender y 1.1
			// and z 15.
			_avatarContext.avatarCamera.transform.localPosition = new Vector3(0, 1.16f, 17.5f);
		}
		else
		{
			_avatarContext.avatarCamera.transform.localPosition = new Vector3(0, 1.1f, 15f);
		}

		// 최초 캡쳐하고 ...
		if (GameData.AvatarIconManager.NeedAvatarIconSet() == true)
		{
			GameData.AvatarIconManager.CaptureAvatarIcon(_avatarContext.GetAvatar(0));	
		}

		// Root motion is turned off so the animations cannot move the avatar away from the origin
		// it was just set to.
		avatarMe.Animator.applyRootMotion = false;

		UpdateEventBtn();
		UpdateAlarms();

         // Auto popups wait until the Start tutorial is done and no tutorial is running.
         if (GameData.Account.CheckTutorialDone("Start") && TutorialManager.Instance.CurrentRunningTutorial == null)
             ShowAutoPopupIfNeeded();
	}

	public void PlayLobbyAnimation()
	{
		if (lobbyNpcAni == null)
		{
			return;
		}
		
		LayeredAvatar avatarMe = _avatarContext.GetAvatar(0);
		
		// Builds the names action0 to action(cnt-1); e.g. cnt 3 gives action0, action1, action2,
		// played as one sequence.
		int cnt = lobbyNpcAni.GetAniCnt();
		List<string> anims = new List<string>();
		for (int i = 0; i < cnt; i++)
		{
			anims.Add(String.Format("action{0}", i));
		}
		
		avatarMe.EmotionAnimationController.PlaySeq(anims, lobbyNpcAni.type, 0.5f);	
	}

	public void SetAvatarVisible(bool isVisible)
	{
		_avatarContext.SetAllAvatarVisible(isVisible);
	}

	/// <summary>
	/// When the friend roulette can't be taken yet, shows a countdown to the next available time;
	/// the counter's final callback calls this method again, which hides the counter once the
	/// roulette is gettable.
	/// </summary>
	void InitTimeCounters()
	{
		var info = GameData.Account.rouletteInfo;

		if (!info.IsFriendRouletteGettable()) {
			_rouletteRemainTime.SetActive (true);
			var rt = _rouletteRemainTime.transform.GetComponentInChildren<RemainTimeCounter>();
			rt.Init (info.GetNextRouletteAvailableTime (), (span, t) => t.text = ST.GetFormattedRemainTimeNumber (span), 
				(t) => InitTimeCounters ());
		} else {
			_rouletteRemainTime.SetActive (false);
		}
	}

	/// <summary>
	/// Stays at its default until the first auto popup; OnAppearFinish compares against it with a
	/// 2-second window and ShowAutoPopupIfNeeded with a 60-minute window.
	/// </summary>
	private System.DateTime lastShowAutoPopup;
	void UpdateEventBtn()
	{
		// 레벨업 패키지
		UIHelper.ClearChildren(_eventBtnListRoot.transform);
		// Reads as (joined and at least one receivable reward) or (level at most the last
		// package's level), since && binds tighter than ||; e.g. with a last package level of 30,
		// an account at level 25 always gets the button. The levelupPkg list must not be empty.
		if (GameData.Account.IsLevelupPkgJoined() && HelperAlarmUpdaters.GetLevelupPkgRecievableCnt() > 0 ||
			GameData.Account.GetLev() <= Def.stockDefinition_c.levelupPkg[Def.stockDefinition_c.levelupPkg.Count - 1].level) // 마지막 레벨업패키지는 리워드는 없는데 이벤트는 떠야함
		{
			var obj = MonoSingleton<CachedAsset>.instance.GetAssetNow<GameObject>(AssetWhere.AssetBundle, "levelupPkgBtn@it", true); 
			if (obj != null)
			{
				var btn = ObjectPool.SpawnChild(_eventBtnListRoot.gameObject, obj);
				// A fresh click event replaces any listeners the spawned object carried, so only
				// the listener added below runs.
				btn.GetComponent<Button>().onClick = new Button.ButtonClickedEvent();
				btn.GetComponent<Button>().onClick.AddListener(() =>
				{
					UI.Appear<LevelupPkgPanel>();
				});

				// helper 갱신.
				var h = btn.GetComponentInChildren<HelperAlarmContext>();
				// This button is spawned after Awake, so its alarm is not in _helperAlarms and is
				// updated here.
				h.UpdateCnt();
			}
		}
		
		var events = Def.eventDefinition.GetAppliedEvents ();
		for (int i = 0; i < events.Count; ++i) {
			var id = events[i];
			var def = Def.eventDefinition.events[id];

			// Closing events drop off once completed; events without a home button asset get no
			// button.
			if (def.closeEvent && GameData.EventInfo.IsCompleted(def.type, id))
				continue;

			if (!def.homeButton.IsNullOrEmpty())
				AddEventButton(id);
		}

		// Asks the grid to lay out the rebuilt buttons.
		_eventBtnListRoot.repositionNow = true;
	}

	void AddEventButton(string eventId)
	{
		var eventDef = Def.eventDefinition.events[eventId];
		var asset = eventDef.homeButton;
		if(!asset.IsNullOrEmpty())
		{
			var obj = MonoSingleton<CachedAsset>.instance.GetAssetNow<GameObject>(AssetWhere.AssetBundle, asset, true);
			if(obj != null)
			{
				var eventBtn = ObjectPool.SpawnChild(_eventBtnListRoot.gameObject, obj);
				eventBtn.GetComponent<Button>().onClick = new Button.ButtonClickedEvent();
				// Click action by priority: a scene opens that panel, else a promotion image opens
				// the event popup, else a URL opens externally; with none set, the click does
				// nothing.
				eventBtn.GetComponent<Button>().onClick.AddListener(()=>{
					if (!eventDef.scene.IsNullOrEmpty())
					{
						_notiManager.HideNotis();
						UI.Appear(eventDef.scene);
					}
					else if (!eventDef.promotionImg.IsNullOrEmpty())
					{
						_notiManager.HideNotis();
						UI.Appear<EventPopupPanel>(p => p.Init(eventDef, eventId));
					}
					else if (!eventDef.url.IsNullOrEmpty())
					{
						Application.OpenURL(eventDef.url);
					}
				});
			}
		}
	}

	void ShowAutoPopupIfNeeded()
	{
		// 앱 시작에서 1시간 이내에는 다시 팝업이 뜨지 않는다.
		if (!lastShowAutoPopup.IsNull())
		{
			// Throttled to one auto popup per 60 minutes of synced UTC time; e.g. a popup shown 45
			// minutes ago returns here.
			if ((Util.SyncUtcNow - lastShowAutoPopup).TotalMinutes < 60)
			{
				return;
			}
		}

		// Until the StartEvent tutorial is done the event list is shown; after that, a configured
		// auto-popup event page opens with ShowEventListDlgByAuto as its callback, with the list
		// as the fallback when none is set. The timestamp is updated in both branches.
		if (!GameData.Account.CheckTutorialDone("StartEvent"))
		{
			ShowEventListDlgByAuto();
			lastShowAutoPopup = Util.SyncUtcNow;
		}
		else
		{
			var eventId = Def.eventDefinition.GetAutoPopupEventId();
			if (!eventId.IsNullOrEmpty())
			{
				var eventDef = Def.eventDefinition.events[eventId];
				EventListItemContext.OpenEventPage(eventDef, eventId, ShowEventListDlgByAuto);
			}
			else
			{
				ShowEventListDlgByAuto();
			}
			
			lastShowAutoPopup = Util.SyncUtcNow;
		}
	}

	void ShowEventListDlgByAuto()
	{
		// With the flag set, the attendance dialog follows the event list through its second
		// callback; otherwise it opens directly. In both cases it opens only when attendance is
		// receivable.
		if (Def.generalDefinition.autoPopupEventPanel)
		{
			_notiManager.HideNotis();
			UI.Appear<EventListDialog>(null, p =>
			{
				if (GameData.EventInfo.IsAttendEventReceivable())
				{
					_notiManager.HideNotis();
					UI.Appear<AttendEventDialog>();
				}
			});
		}
		else
		{
			if (GameData.EventInfo.IsAttendEventReceivable())
			{
				_notiManager.HideNotis();
				UI.Appear<AttendEventDialog>();
			}
		}
	}

    [ContextMenu("test")]
    public void test()
    {
        // url 
        string url = murl + "?puid=" + uid;

        string salt = Def.generalDefinition.selvolorSalt;

        string saltedUrl = salt + url;
        string hash = Util.GetBase64Sha256Hash(saltedUrl);

        url = url + "&c=" + hash;
    }
}
