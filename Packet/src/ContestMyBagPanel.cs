/*
 * Runs the dress-up screen for entering a contest, from outfit selection to joining a contest game
 * room. A press of the participation button goes through contestParticipationHandler to
 * ContestParticipationTemplateFunc. That method runs the validator, saves the outfit, blocks
 * input, starts a 7-second timeout coroutine and then calls AfterValidation. AfterValidation
 * fetches room info, switches TCP server if the room lives on another one, and joins the room. On
 * success AppearGameRoom stops the timeout and opens the final election panel. On error or
 * timeout, InitContestUI restores the selection layout; the error callbacks also undo the
 * durability reduction.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class ContestMyBagPanel : MyBagPanel
{
	/// <summary>
	/// Set in Awake to ContestGameData.LoadCurrentContestInfo and called with the synced UTC time
	/// before the contest data is read in LoadCurrentContestInfo.
	/// </summary>
	public Action<DateTime> loadContestInfoHandler;
	public Action contestParticipationHandler;

	[SerializeField] private RemainTimeCounter _remainTime;
	[SerializeField] private UGUIShowTween _areaClothSelection;
	[SerializeField] private Text _contestConceptText;
	[SerializeField] private GameObject _syncWaitingDeemer;
	[SerializeField] private Text _contestEnergyCost;
	[SerializeField] private Button _startBtn;

	public FashionShowConditionSubPanel fashionShowConditionSubPanel;

	/// <summary>
	/// Set true when participation starts and cleared by InitGameRoomState; CheckGameRoomJoin
	/// treats it still being true at the deadline as a timed-out join.
	/// </summary>
	private bool isWaitingMode;
	/// <summary>
	/// The packets in flight are kept here so a timeout can cancel them through
	/// CancelPacketProcess.
	/// </summary>
	private Packet.IPacket executingPacket;
	private Tcp.IRespondableClientPacket executingTcpPacket;
	private Coroutine checkGameRoomJoinRoutine;

	public override bool OnHardwareBack(Action action = null)
	{
		// With no action given and dye mode open, back only resets and leaves dye mode; both paths
		// return true, so the back press is always consumed.
		if (action == null && _DyeObjs != null && _DyeObjs.activeInHierarchy)
		{
			OnClickDyeReset();
			DyeModeChange(false);
			RefreshItemList(true);
				
			return true;
		}

		// Leaving the panel happens only after the player confirms the exit message box.
		UI.ShowMessageBoxST("ConfirmExitContestMyBag", () =>
		{
			base.OnHardwareBack(action);
		}, true);

		return true;
	}

	protected override void Awake()
	{
		base.Awake();

		loadContestInfoHandler = Singleton<ContestGameData>.instance.LoadCurrentContestInfo;

		contestParticipationHandler = () =>
		{
			ContestParticipationTemplateFunc(ContestParticipationValidator, AfterValidation);
		};

		// 컨텐스트 레이아웃 개편으로 인해 기존 MyBagPanel에 등록되었던 리스너 제거
		_startBtn.onClick.RemoveListener(PlayNormalBtnTouchSound);
	}

	/// <summary>
	/// 컨텍스트 레이아웃 개편으로 인해
	/// 컨텐스트 패널은 항상 자신이 최상단 레이어드 패널이 되었다. 따라서, 스택 내부에서 패널 사운드 처리하기 위해 구현.
	/// </summary>
	public override bool IsLogicalSubPanel()
	{
		return true;
	}

	protected override void OnDisappearFinish()
	{
		base.OnDisappearFinish();

		FashionShowConditionSubPanel.UnsetStage();

		AvatarManager.GameAvatar.ResetCostumeKeepFaceAndSkinColor();
	}

	protected override void OnUncoverStart(bool fromOpaqueFullScreen)
	{
		base.OnUncoverStart(fromOpaqueFullScreen);

		// The contest UI is rebuilt only when a full-screen opaque panel uncovers this one.
		if (fromOpaqueFullScreen)
		{
			InitContestUI();
		}
	}

	public override void Init(LayeredAvatar avatar)
	{
		base.Init(avatar);

		gameDataProvider = new GameDataProvider(Avatar.GetCostumeList());

		gameDataProvider.LoadHavingItems();
	}

	private void InitContestUI()
	{
		// Restores the pre-waiting state: shows the selection area, hides the waiting dimmer,
		// clears waiting mode, reloads contest info and shows the energy cost.
		_areaClothSelection.ShowImmediate();

		_syncWaitingDeemer.SetActive(false);

		InitGameRoomState();

		LoadCurrentContestInfo();

		_contestEnergyCost.text = "- " + Def.generalDefinition.energy.
			energyCostContest;
	}

	private void LoadCurrentContestInfo()
	{
		loadContestInfoHandler(Util.SyncUtcNow);

		var tasteCatchKey = Singleton<ContestGameData>.instance.CurrentTasteCatchKey;
		var tasteCatchGender = Singleton<ContestGameData>.instance.CurrentTasteCatchGender;
		var tasteCatchDef = Def.GetTasteCatchDefinition(tasteCatchGender);
		var tasteCatchStageProto = tasteCatchDef.tasteCatchs[tasteCatchKey];

		_contestConceptText.text = ST.GetContestTitle(Singleton<ContestGameData>.instance.Proto.titleTC);

		// Counts down to the contest expiry, formatting each remaining span and switching to the
		// "contestEnd" text once it runs out.
		_remainTime.Init(
			Singleton<ContestGameData>.instance.ContestExpireDtm,
			(span, t) => t.text = ST.GetFormattedRemainTime(span),
			t => t.text = ST.Get("contestEnd"),
			true);
	}

	protected override void RegisterFirstCategoryHook()
	{
		var contestKey = Singleton<ContestGameData>.instance.CurrentTasteCatchKey;

		var preCostumes = UserPrefs.GetContestPrevCostumes(contestKey);

		// A "prev" category is offered only when an outfit was saved for this taste catch key by
		// an earlier participation, and it starts selected if selectedCategory is "prev".
		if (!preCostumes.IsNullOrEmpty())
		{
			items_category.Add(new CategoryListItemContext.DataPrototype("prev", false, "prev" == selectedCategory, GameData.Character.gender, false));
		}
	}

	protected override IEnumerator InitLazyLoadOnAppear()
	{
		InitContestUI();

		yield return base.InitLazyLoadOnAppear();

		yield return (Avatar.Apply());

		var currentTasteCatchKey = Singleton<ContestGameData>.instance.CurrentTasteCatchKey;
		var currentContestGender = Singleton<ContestGameData>.instance.CurrentTasteCatchGender;
		var tasteCatchDef = Def.GetTasteCatchDefinition(currentContestGender);
		var stageProto = tasteCatchDef.tasteCatchs[currentTasteCatchKey];

		// The stage comes from the taste catch definition for the current gender, indexed by the
		// current key.
		FashionShowConditionSubPanel.SetStage(ST.Get("contest"), stageProto, null, null);
	}

	protected override IEnumerator OnLazyLoadDone()
	{
		InitContestUI();

		yield return base.OnLazyLoadDone();

		fashionShowConditionSubPanel.Init(_singleAvatarContext.GetAvatar());
	}

	/// <summary>
	/// Checks run in order and the first failure stops the rest; durability is reduced last, so it
	/// is only spent once every other check has passed.
	/// </summary>
	bool ContestParticipationValidator()
	{
		if (Util.SyncUtcNow > Singleton<ContestGameData>.instance.ContestExpireDtm)
		{
			// An expired contest closes this panel when the message box is dismissed.
			UI.ShowMessageBoxST("ContestAlreadyExpired", null, false, null, (b) => UI.Disappear(this, null, true));
			return false;
		}

		// 패션쇼 조건 체크
		if (!fashionShowConditionSubPanel.CheckTasteCatchConditions())
		{
			return false;
		}

		// 착장 일부를 해제하였는지 검사
		if (!EnsureRequiredPartForFashionShow(true))
		{
			return false;
		}

		if (!GameData.EnsureAssetEnough(RewardType.energy, Def.generalDefinition.energy.energyCostContest))
		{
			return false;
		}

		if (GameData.Account.contestInfo.IsPreviousNotReceivedRewardExists())
		{
			OverlayIconManager.Instance.ShowSimpleNoticeST("NotReceivedContestReward");

			return false;
		}

		if (!GameData.Character.ReduceCurCostumeDurability(Avatar.GetCostumeList()))
		{
			return false;
		}

		return true;
	}

	void AfterValidation(List<CostumeInfo> costumeInfo)
	{
		// When the room's TCP server key differs from the current connection, the client changes
		// server and re-initializes the connector, and only joins the room after reconnection
		// ends.
		executingPacket = new Packet.ContestGetRoomInfo(TcpServer.tcpServerInfo);
		(executingPacket as Packet.ContestGetRoomInfo).Send(r =>
		{
			if (TcpServer.connInfo.serverKey != r.ri.tcpServerInfo.serverKey)
			{
				MonoSingleton<DisconnectionHandler>.instance.OnTcpReconnectionStart();

				new Tcp.CChangeServer().Send(csr =>
				{
					TcpServer.InitConnector(r.ri.tcpServerInfo, GameData.Account.id, GameData.Character.id, MonoSingleton<Session>.instance.sessionId,
						() =>
					{
						MonoSingleton<DisconnectionHandler>.instance.OnTcpReconnectionEnd();
						ConnectToGameRoom(r.ri, costumeInfo);
					});
				});
			}
			else
			{
				ConnectToGameRoom(r.ri, costumeInfo);
			}
		},
		(ec, em) =>
		{
			// On error, input is unblocked, the error code is shown, the selection UI is restored
			// and the durability reduction is undone.
			UI.UnblockInput();
			UI.ShowMessageBoxST(ec.ToString(), null, false);
			InitContestUI();
			GameData.Character.CancelReduceCurCostumeDurability(costumeInfo);
			return true;
		});
	}

	void ConnectToGameRoom(CRoomInfo ri, List<CostumeInfo> costumeInfo)
	{
		// The join request carries the room id, the contest prototype and the outfit chosen at
		// validation time.
		executingTcpPacket = new Tcp.CGameRoomJoin(ri.roomId, Singleton<ContestGameData>.instance.Proto, costumeInfo);
		(executingTcpPacket as Tcp.CGameRoomJoin).Send(r =>
		{
			AppearGameRoom();
		},
		(ec, em) =>
		{
			UI.UnblockInput();
			UI.ShowMessageBoxST(ec.ToString(), null, false);
			InitContestUI();
			GameData.Character.CancelReduceCurCostumeDurability(costumeInfo);
			return true;
		});
	}

	public void ContestParticipationTemplateFunc(Func<bool> validator, Action<List<CostumeInfo>> afterValidation)
	{
		// On a failed validation nothing changes: no outfit is saved and input stays unblocked.
		if (!validator.CallIfNotNull())
		{
			return;
		}

		var costumeInfo = Avatar.GetCostumeList();

		// The outfit is saved under the taste catch key so that the "prev" category can offer it
		// next time.
		UserPrefs.SetContestPrevCostumes(Singleton<ContestGameData>.instance.CurrentTasteCatchKey,	costumeInfo);

		UI.BlockInput();
		_syncWaitingDeemer.SetActive(true);
		MoveUIForWaitingContestStart();
		fashionShowConditionSubPanel.enabled = false;
		isWaitingMode = true;
		// The timeout is started before any request is sent, so it also covers requests whose
		// callbacks never arrive.
		checkGameRoomJoinRoutine = StartCoroutine(CheckGameRoomJoin());

		afterValidation(costumeInfo);
	}

	public void OnClickContestParticipation()
	{
		contestParticipationHandler.CallIfNotNull();

		SoundManager.PlayOneShot("ChangeScene");
	}

	IEnumerator CheckGameRoomJoin()
	{
		var MAX_WAITING_SECS = 7;

		// The deadline is polled once per frame against real UTC time; for example, a start at
		// 12:00:00 gives up after 12:00:07.
		var until = DateTime.UtcNow.AddSeconds(MAX_WAITING_SECS);

		while (isWaitingMode && DateTime.UtcNow < until)
		{
			yield return null;
		}

		// If still waiting, the pending packets are cancelled, input is unblocked and the UI is
		// restored once the player closes the message.
		if (isWaitingMode)
		{
			CancelPacketProcess();

			UI.UnblockInput();
			UI.ShowMessageBoxST("NoTcpResponse", () =>
			{
				InitContestUI();
			});
		}
	}

	private void CancelPacketProcess()
	{
		if (executingPacket != null)
		{
			executingPacket.CancelPacketProcess();
		}
		if (executingTcpPacket != null)
		{
			executingTcpPacket.CancelPacketProcess();
		}
		// Both fields are cleared, so a second call cancels nothing.
		executingPacket = null;
		executingTcpPacket = null;
	}

	public void AppearGameRoom()
	{
		// Stopping the timeout keeps it from reporting a failure after a successful join.
		if (checkGameRoomJoinRoutine != null)
		{
			this.StopCoroutine(checkGameRoomJoinRoutine);
			checkGameRoomJoinRoutine = null;
		}

		// Input is unblocked when the election panel appears, and this panel is removed from the
		// stack through the third callback.
		UI.Appear<ContestFinalElectionPanel>
			(
				p => UI.UnblockInput(),
				null,
				p => UI.RemovePanelInStack(this),
				true
			);

		// The play count is keyed by day of month: on day 5 with no "cpc5" value, keys "cpc1" to
		// "cpc31" are deleted, then "cpc5" is stored as 1 and reported to analytics.
		var contestPlayKey = "cpc" + System.DateTime.Now.Day.ToString();
		int contestPlay = UserPrefs.GetInt(contestPlayKey, 0);

		if (contestPlay == 0) // 이번달 최초 진행
		{
			for (int i = 1; i <= 31; i++) // 이번달 컨테스트 진행 값 초기화
				UserPrefs.DeleteKey("cpc" + i.ToString());
		}

		contestPlay++;

		PhoneInterface.analyzerProvider.Contest(GA.ContestAction.Play, contestPlay);

		UserPrefs.SetInt(contestPlayKey, contestPlay);
	}

	void MoveUIForWaitingContestStart()
	{
		_areaClothSelection.Hide();
	}

	void InitGameRoomState()
	{
		isWaitingMode = false;
		// Also clears the room state held by ContestGameData.
		Singleton<ContestGameData>.instance.OnLeaveRoom();
	}

	public override IEnumerator LoadDummyMyBag()
	{
		yield return TutorialManager.Instance.BlackOut();

		var key = Singleton<ContestGameData>.instance.CurrentTasteCatchKey;

		// The tutorial's initial outfit for the current key is applied only after asset downloads
		// finish.
		while (ABManager.IsAssetDownloading)
		{
			yield return null;
		}
		yield return ApplyDummyMyBag(Def.tutorialDefinition.stageInitDress[key]);

		yield return TutorialManager.Instance.ShowUI();
	}
}
