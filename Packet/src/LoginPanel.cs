/*
 * Runs the login screen from panel appearance to the point where the player can enter the game.
 * Process picks the input layout from the auth provider type and shows the terms. On agreement,
 * Process2 checks version and maintenance, waits for authorization, and fetches the asset bundle
 * URL. It then downloads the default bundles (asking first when they are large) and the
 * early-stage bundles, and sends the login packet. OnReceiveLogin stores the account reply and
 * shows the click notice. The start tap then plays an effect and routes to the story or character
 * select panel, which reads that stored reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LoginPanel : PanelContext, ILoginStateViewer
{

	/// <summary>
	/// Seconds handed to _connectionTimer in Process2. If the timer expires first, an AssetTimeout
	/// message is shown and the app quits. 600 gives the whole download phase ten minutes.
	/// </summary>
	int ASSET_WAITING_TIMEOUT_SECS = 600;

	[SerializeField] Text 	_version;
	[SerializeField] Text 	_isDebug;
	[SerializeField] InputField 	_currentID;
	[SerializeField] Slider	_progressRatio;
	[SerializeField] Text	_progressText;
	[SerializeField] GameObject _areaNormal;
	[SerializeField] GameObject _areaKakao;
	[SerializeField] Image _clickNotice;
	[SerializeField] Text	_initializingText;

	[SerializeField] Button _flowerBtn;
	[SerializeField] GameObject _effectSunshineExplo;

	[SerializeField] RemainTimeCounter _connectionTimer;

	[SerializeField] GameObject _btnGuestLogin;

	/// <summary>
	/// Assigned in Process from the active area's "areaLoginBtns" child. LoginButtonVisible
	/// dereferences it, so it works only after Process has run up to its first yield, which happens
	/// inside Init's StartCoroutine call.
	/// </summary>
	GameObject _loginButtons;

	/// <summary>
	/// Started once the download confirmation gate opens and stopped after the bundle loops. The
	/// elapsed time is reported as "AssetBundle"/"download" timing even on the relogin path, where
	/// the loops are skipped.
	/// </summary>
	Stopwatch stopwatch = new Stopwatch();

	public static List<string> allAssetNames = new List<string>();
	/// <summary>
	/// True whenever the auth provider is not WindowsAuthProvider. When true, ProcessOnClickLogin
	/// leaves localUser untouched by the ID field.
	/// </summary>
	bool isKakaoMode;
	/// <summary>
	/// When true, Process2 skips both progress loops and the wait for definitions and goes straight
	/// to SendLogin after the confirmation gate.
	/// </summary>
	bool isRelogin;
	/// <summary>
	/// Set only by OnReceiveLogin. MoveToCharacterSelect reads it, and the click notice that
	/// invites the start tap appears only after it is set.
	/// </summary>
	Packet.Login.ReceiveData loginReceiveData;
	/// <summary>
	/// Stays null until StartDownloadDefaultAssetBundles has finished initializing the manifest.
	/// Process2 polls for non-null before reading stage info from it or unblocking it.
	/// </summary>
	ABLoadDefaultAssetBundlesOperation downloadDefaultAssetBundlesOperation;
	ABLoadAssetBundlesBatchOperation downloadEarlyStageAssetBundlesOperation;

	public LoginPanel()
	{
		_opaqueFullscreen = true;
		_useLoadingCover = false;
		_showStatusBar = false;
		_hasDimmer = false;
	}

	public string Version
	{
		get { return _version.text; }
		set { _version.text = value; }
	}

	public bool IsDebug
	{
		get { return _isDebug.gameObject.activeSelf; }
		set { _isDebug.gameObject.SetActive(value); }
	}

	public float ProgressRatio
	{
		get { return _progressRatio.value; }
		set { _progressRatio.value = value; }
	}

	public string ProgressText
	{
		get { return _progressText.text; }
		set { _progressText.text = value; }
	}

	public string InitializingText
	{
		get { return _initializingText.text; }
		set { _initializingText.text = value; }
	}

	public bool InitializingTextVisible
	{
		get { return _initializingText.gameObject.activeSelf; }
		set { _initializingText.gameObject.SetActive(value); }
	}

	public bool CurrentIDVisible
	{
		get { return _currentID.gameObject.activeSelf; }
		set { _currentID.gameObject.SetActive(value); }
	}

	public bool ProgressBarVisible
	{
		get { return _progressRatio.gameObject.activeSelf; }
		set { _progressRatio.gameObject.SetActive(value); }
	}

	public bool LoginButtonVisible
	{
		get { return _loginButtons.activeSelf; }
		set { _loginButtons.SetActive(value); }
	}

	public bool ClickNoticeVisible
	{
		get { return _clickNotice.gameObject.activeSelf; }
		set { _clickNotice.gameObject.SetActive(value); }
	}

	/// <summary>
	/// Shows the label only when the provider passes non-empty text, so clearing the state also
	/// hides it.
	/// </summary>
	string ILoginStateViewer.stateText
	{
		set
		{
			InitializingText = value;
			InitializingTextVisible = !value.IsNullOrEmpty();
		}
	}

	public override bool IsLogicalMasterPanel()
	{
		return true;
	}

	public override bool OnHardwareBack(Action action = null)
	{
		// dummy
		return true;
	}

	/// <summary>
	/// Registers as the state viewer before Init so status text from the auth provider lands in
	/// _initializingText during the whole flow.
	/// </summary>
	protected override void OnAppearStart()
	{
		base.OnAppearStart();

		PhoneInterface.authProvider.setLoginStateViewer(this);

		Init();
	}

	/// <summary>
	/// Each call starts another Process coroutine. isRelogin is kept for Process2 to read later.
	/// </summary>
	public void Init(bool isRelogin = false)
	{
		isKakaoMode = false;
		this.isRelogin = isRelogin;
		ProgressRatio = 0;
		ProgressText = ST.Get("LoginPanel_LabelPregress");
		SoundManager.PlayLobbyBgm();
		StartCoroutine(Process());
	}

	void SendLogin()
	{
		new PacketSequence.LoginSequence(OnReceiveLogin, OnErrorLogin);
	}

	/// <summary>
	/// The saved id is what Process restores into the ID field on the next launch under
	/// WindowsAuthProvider.
	/// </summary>
	void OnReceiveLogin(Packet.Login.ReceiveData data)
	{
		PlayerPrefs.SetString("lastLoginId", PhoneInterface.authProvider.localUser.id);
		loginReceiveData = data;
		ShowNoticeIfNeeded();
        
        PhoneInterface.billingProvider.InitBilling();

		StartCoroutine(GetSeltariaGiftsIfNeeded());
	}

	/// <summary>
	/// When the logged-in user id is positive, the click notice waits until the gift refresh yields
	/// back, so the start tap cannot come before it.
	/// </summary>
	IEnumerator GetSeltariaGiftsIfNeeded()
	{
		if (0 < Seltaria.SeltariaSDK.Instance.LoggedInUserId)
		{
			yield return CSeltariaGiftInventory.RefreshSeltariaGifts();
		}
		ClickNoticeVisible = true;
	}

	void ShowNoticeIfNeeded()
	{
		var protos = Def.noticeDefinition.GetAppliedNotices(Util.SyncUtcNow);
		if (!protos.IsNullOrEmpty())
		{
			UI.Appear<NoticeDialog>(p => { p.Init(protos[0], protos); }, null);
		}
	}

	/// <summary>
	/// Only AuthorizeFail is handled here: it shows a message that quits on close and returns true.
	/// Every other code returns false, so it is left unhandled by this method.
	/// </summary>
	bool OnErrorLogin(ErrorCode code, string message)
	{
		switch (code)
		{
			case ErrorCode.AuthorizeFail:
				UI.ShowMessageBoxST("AuthorizeFail", () =>
				{
					Application.Quit();
				}, false);
				return true;
		}
		return false;
	}

	/// <summary>
	/// Passed to PrepareLogin as its second callback. ts is timeLeftSecs as a TimeSpan, so 5400 is
	/// formatted as about 1h30m. Confirm runs OnClickReregister, and cancel brings the login
	/// buttons back.
	/// </summary>
	void ShowReRegisterPopup(int timeLeftSecs)
	{
		Def.Suspend();

		CurrentIDVisible = true;
		LoginButtonVisible = false;
		InitializingTextVisible = false;

		TimeSpan ts = (DateTime.Now.AddSeconds(timeLeftSecs) - DateTime.Now);
		string title = ST.Get("titleUnregisteredUser");
		string message = string.Format(ST.Get("textUnregisteredUser"),
			string.Format(ST.Get("remainTimeStringFormat"), ST.GetFormattedRemainTime(ts)));
		UI.ShowMessageBox(title, message, ST.Get("confirm"), OnClickReregister, ST.Get("cancel"), () =>
		{
			LoginButtonVisible = true;
		});
	}

	/// <summary>
	/// The ID field may hold "type:id". For example, "Guest:abc" sets authType by Enum.Parse and id
	/// "abc"; any third segment is ignored. A type name outside AuthType makes Enum.Parse throw.
	/// </summary>
	void ProcessOnClickLogin(AuthProvider.LoginType loginType)
	{
		LoginButtonVisible = false;

		if (PhoneInterface.authProvider.IsTermsAgreed())
		{
			if (!isKakaoMode)
			{
				if (_currentID.text.Contains(':'))
				{
					string[] splited = _currentID.text.Split(':');
					PhoneInterface.authProvider.localUser.authType = (AuthProvider.AuthType)Enum.Parse(typeof(AuthProvider.AuthType), splited[0]);
					PhoneInterface.authProvider.localUser.id = splited[1];
				}
				else
				{
					PhoneInterface.authProvider.localUser.id = _currentID.text;
				}
			}

			CurrentIDVisible = false;

			// Def is resumed here because PrepareLogin's first callback and ShowReRegisterPopup
			// both suspend it.
			PhoneInterface.authProvider.Login(loginType, () =>
			{
				Def.Resume();
			});
		}
		else
		{
			// If terms are still not agreed, agreeing now restarts Process2 from the version check
			// rather than logging in directly.
			ShowTermsDialogIfNeeded(() =>
			{
				StartCoroutine(Process2());
			}, () =>
			{
				LoginButtonVisible = true;
			});
		}
	}

	public void OnClickDebugLogin()
	{
		ProcessOnClickLogin(AuthProvider.LoginType.Debug);
	}

	public void OnClickKakaoLogin()
	{
		ProcessOnClickLogin(AuthProvider.LoginType.Kakao);
	}

	/// <summary>
	/// Guest login goes through a confirmation box first; declining leaves the login buttons hidden
	/// by nothing, since ProcessOnClickLogin has not run.
	/// </summary>
	public void OnClickGuestLogin()
	{
		UI.ShowMessageBoxST("GuestLoginConfirm", () =>
		{
			ProcessOnClickLogin(AuthProvider.LoginType.Guest);
		});
	}

	public void OnClickLogout()
	{
		PhoneInterface.authProvider.Logout();
	}

	public void OnClickStart()
	{
		// Started by name, which matches the iterator method below.
		StartCoroutine("ShowFlowerClickAniAndStart");
	}

	/// <summary>
	/// The effect components are optional and null-checked. The 0.8 s wait lets the press animation
	/// and particles play before navigation.
	/// </summary>
	IEnumerator ShowFlowerClickAniAndStart()
	{
		ClickNoticeVisible = false;
		if (_flowerBtn != null && _flowerBtn.GetComponent<Animator>() != null)
		{
			_flowerBtn.GetComponent<Animator>().CrossFade("Pressed", 0f);
		}

		if (_effectSunshineExplo != null && _effectSunshineExplo.GetComponent<ParticleSystem>() != null)
		{
			_effectSunshineExplo.GetComponent<ParticleSystem>().Play();
		}

		yield return new WaitForSeconds(0.8f);

		MoveToCharacterSelect();
	}

	/// <summary>
	/// After a successful cancel of the unregister, both the ID field and the login buttons stay
	/// hidden and Def is resumed.
	/// </summary>
	void OnClickReregister()
	{
		PhoneInterface.authProvider.CancelUnregister(() =>
		{
			PhoneInterface.logProvider.LogLeaveCancel(PhoneInterface.authProvider.localUser.GetAccountId());
			Def.Resume();
			CurrentIDVisible = false;
			LoginButtonVisible = false;
		});
	}

	void OnClickCancelReregister()
	{
		LoginButtonVisible = true;
	}

	IEnumerator Process()
	{
		IsDebug = UnityEngine.Debug.isDebugBuild;
		Version = Application.version;
		ClickNoticeVisible = false;
		ProgressBarVisible = false;
		// Only the Windows provider uses the typed ID field, prefilled from the last id saved by
		// OnReceiveLogin.
		if (PhoneInterface.authProvider is WindowsAuthProvider)
		{
			if (PlayerPrefs.HasKey("lastLoginId"))
			{
				string loginId = PlayerPrefs.GetString("lastLoginId");
				PhoneInterface.authProvider.localUser.id = loginId;
			}
			_currentID.text = PhoneInterface.authProvider.localUser.id;
			isKakaoMode = false;
		}
		else
		{
			isKakaoMode = true;
		}
		_areaNormal.SetActive(!isKakaoMode);
		_areaKakao.SetActive(isKakaoMode);

		GameObject selectedObj = isKakaoMode ? _areaKakao : _areaNormal;

		// Transform.Find returns null when the child is missing, and reading .gameObject would
		// then throw.
		_loginButtons = selectedObj.transform.Find("areaLoginBtns").gameObject;

		_btnGuestLogin.gameObject.SetActive(Session.instance.GetServiceInfo().IsGuestLoginEnabled());
		LoginButtonVisible = false;


		// Agreement starts Process2 as a separate coroutine. Disagreement only shows the login
		// buttons, and ProcessOnClickLogin checks the terms again on the next tap.
		ShowTermsDialogIfNeeded(() =>
		{
			StartCoroutine(Process2());
		}, () =>
		{
			LoginButtonVisible = true;
		});

		yield return null;
	}

	IEnumerator Process2()
	{
		// Each login path converges after PrepareLogin on the Authorized() wait below.
		if (Session.instance.GetServiceInfo().IsCheckSeltariaVersion())
		{
			yield return CheckVersionAndMaintenance();
		}

		// Three callbacks: the first suspends Def and shows the ID field and buttons for a manual
		// login, the second receives the seconds left for re-registration, and the third hides the
		// ID field and buttons.
		PhoneInterface.authProvider.PrepareLogin(
			() =>
			{
				Def.Suspend();
				CurrentIDVisible = true;
				LoginButtonVisible = true;
				InitializingTextVisible = false;
			}, ShowReRegisterPopup,
			() =>
			{
				CurrentIDVisible = false;
				LoginButtonVisible = false;
			});

		yield return Util.WaitForSignal(() => PhoneInterface.authProvider.Authorized());

		LoginButtonVisible = false;

		// The per-tick callback is empty; only expiry matters. SetDisable near the end cancels the
		// timer once downloads finish.
		_connectionTimer.Init(DateTime.UtcNow.AddSeconds(ASSET_WAITING_TIMEOUT_SECS), (ts, t) =>
		{
		}, t =>
		{
			UI.ShowMessageBoxST("AssetTimeout", null, onClose : (b) =>
			{
				Application.Quit();
			});
		});

		HttpServer.Init(Session.instance);

		// The download runs in its own coroutine while definition data is refreshed in parallel,
		// so the wait below covers both the URL reply and manifest initialization.
		new Packet.UrlGet().Send(data =>
		{
			string url = HttpServer.GetAssetBundleURL(data.assetBundle);
			StartCoroutine(StartDownloadDefaultAssetBundles(url));
		});

		Def.UpdateDefinitionDataFromServer();
		yield return Util.WaitForSignal(() => this.downloadDefaultAssetBundlesOperation != null);

		// Sizes are looked up per OS with dots replaced by underscores. For example, "ui.common"
		// needs both "ui_common" and "ui_common_manifest" entries, or that bundle adds nothing to
		// the total.
		TextAsset ta = Resources.Load<TextAsset>("Definition/assetBundleSizeTable");
		CAssetBundleSizeTable assetBundleSizeTable = JsonMapper.Deserialize<CAssetBundleSizeTable>(ta.text);
		GameData.AssetBundleSizeTable = assetBundleSizeTable;

		int totalSize = 0;
		for (int i = 0; i < downloadDefaultAssetBundlesOperation.assetBundlesInfoAtStage[0].assetBundleNames.Count; i++)
		{
			string bundleName = downloadDefaultAssetBundlesOperation.assetBundlesInfoAtStage[0].assetBundleNames[i].Replace(".", "_");
			if (assetBundleSizeTable[PhoneInterface.GetOS()].ContainsKey(bundleName) && assetBundleSizeTable[PhoneInterface.GetOS()].ContainsKey(bundleName + "_manifest"))
			{
				totalSize += assetBundleSizeTable[PhoneInterface.GetOS()][bundleName];
				totalSize += assetBundleSizeTable[PhoneInterface.GetOS()][bundleName + "_manifest"];
			}
		}

		// ay gates Process2 until the download is unblocked. Index 0 of the box unblocks it, and
		// any other index quits.
		WaitFrameYieldable ay = new WaitFrameYieldable();
		// Integer division truncates: 5,000,000 bytes gives 4882 KB, then 4 MB. The prompt appears
		// only when this is strictly above askMinSize.
		int totalSizeInMB = totalSize / 1024 / 1024;
		if (totalSizeInMB > assetBundleSizeTable.askMinSize)
		{
			UI.ShowMessageBox(ST.Get("titleConfirmResourceDownload"), string.Format(ST.Get("textConfirmResourceDownload"), totalSizeInMB), ST.Get("buttonOK"), null, ST.Get("buttonCancel"),
				null, null, null, (int n) =>
			{
				if (0 == n)
				{
					downloadDefaultAssetBundlesOperation.isBlocked = false;
					ay.SetDone();
				}
				else
				{
					Application.Quit();
				}
			});
		}
		else
		{
			downloadDefaultAssetBundlesOperation.isBlocked = false;
			ay.SetDone();
		}
		yield return ay;

        InitializingTextVisible = false;

        stopwatch.Start();

		if (!isRelogin)
		{
			ProgressBarVisible = true;

			while (!this.downloadDefaultAssetBundlesOperation.isDone)
			{
				ABManager.LoadingStage currentStage = downloadDefaultAssetBundlesOperation.GetCurStage();
				int loadedFileCount = downloadDefaultAssetBundlesOperation.GetFinishedCountAtCurStage();
				int allFileCountTotal = downloadDefaultAssetBundlesOperation.GetTotalCountAtCurStage();

				// Bundle files and definitions share one bar. For example, 3 of 10 files and 2 of
				// 5 definitions gives 5/15, about 0.33. File counts are per stage, so the ratio
				// restarts with each stage.
				this.ProgressRatio = (float)(loadedFileCount + Def.getReadinessDefCount()) / (allFileCountTotal + Def.getAllDefCount());
				this.ProgressText = ST.Get("ABL_" + currentStage.ToString());

				yield return null;
			}

			// Early-stage names come from Def.generalDefinition, so all definitions must be ready
			// before that list is built.
			yield return Util.WaitForSignal(Def.AllDataReady);


			// AssetBundleExtended
			StartDownloadEarlyStageAssetBundles();
			while (!this.downloadEarlyStageAssetBundlesOperation.isDone)
			{
				ABManager.LoadingStage currentStage = downloadEarlyStageAssetBundlesOperation.GetCurStage();
				int loadedFileCount = downloadEarlyStageAssetBundlesOperation.GetFinishedCountAtCurStage();
				int allFileCountTotal = downloadEarlyStageAssetBundlesOperation.GetTotalCountAtCurStage();

				this.ProgressRatio = (float)(loadedFileCount + Def.getReadinessDefCount()) / (allFileCountTotal + Def.getAllDefCount());
				this.ProgressText = ST.Get("ABLE_" + currentStage.ToString());

				yield return null;
			}

			ProgressBarVisible = false;
		}

		stopwatch.Stop();
		PhoneInterface.analyzerProvider.Timing("AssetBundle", "download", stopwatch.ElapsedMilliseconds);

		_connectionTimer.SetDisable();

		SendLogin();
	}

	/// <summary>
	/// The preload option and source URL are set before Initialize, and the manifest must finish
	/// loading before the default download can be requested.
	/// </summary>
	IEnumerator StartDownloadDefaultAssetBundles(string url)
	{
		ABManager.PreloadOption = ABPreloadOption.Normal;
		ABManager.SetSourceAssetBundleURL(url);

		ABLoadManifestOperation init = ABManager.Initialize();
		while (!init.isDone)
		{
			yield return null;
		}

		downloadDefaultAssetBundlesOperation = ABManager.DownloadDefaultAssetBundles();

		yield return null;
	}

	/// <summary>
	/// The HashSet drops duplicate names from preloadAbNames before the batch is requested.
	/// </summary>
	void StartDownloadEarlyStageAssetBundles()
	{
		var assetBundleDownloadList = new HashSet<string>();
		assetBundleDownloadList.AddRange(Def.generalDefinition.preloadAbNames);

		downloadEarlyStageAssetBundlesOperation = ABManager.DownloadAssetBundlesBatch(assetBundleDownloadList.ToList(), false);
	}

	/// <summary>
	/// Compares dot-separated segments numerically, padding missing ones with "0" and falling back
	/// to string.Compare when a pair is not numeric. So "1.2" is below "1.10", "1.2" equals
	/// "1.2.0", and null acts as "".
	/// </summary>
	static int CompareVersionStrings(string a, string b)
	{
		string[] pa = (a ?? "").Split('.');
		string[] pb = (b ?? "").Split('.');
		for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
		{
			string sa = i < pa.Length ? pa[i] : "0";
			string sb = i < pb.Length ? pb[i] : "0";
			int na, nb;
			int c = (int.TryParse(sa, out na) && int.TryParse(sb, out nb)) ? na.CompareTo(nb) : string.Compare(sa, sb);
			if (c != 0) return c;
		}
		return 0;
	}

	/// <summary>
	/// The returned gate completes only when login may continue. With maintenance on, an allowed IP
	/// or an allowed account id continues after a message, and anyone else gets a quit. Choosing
	/// update in either update box opens the market page without completing the gate.
	/// </summary>
	Yieldable CheckVersionAndMaintenance()
	{
		WaitFrameYieldable ay = new WaitFrameYieldable();
		PhoneInterface.authProvider.CheckVersionAndMaintenance((isMaintenance, maintenanceMsg, dataVer, appVer, appupdate, marketUrl, isAllowedIP) =>
		{
			if (isMaintenance)
			{
				if (isAllowedIP)
				{
					UI.ShowMessageBoxST("MaintenanceAllowedIP", null, onClose : (b) =>
					{
						ay.SetDone();
					});
				}
				else if (Session.instance.GetConfig().GetAllowedMaintenanceServerEnter(PhoneInterface.authProvider.localUser.GetAccountId()))
				{
					UI.ShowMessageBoxST("MaintenanceAdminId", null, onClose : (b) =>
					{
						ay.SetDone();
					});
				}
				else
				{
					UI.ShowMessageBox(ST.Get("titleServerMaintenance"), maintenanceMsg, onClose : (b) =>
					{
						Application.Quit();
					});
				}
			}
			else
			{
				// Stored for the settings dialog whether or not an update is offered.
				SettingsDialog.RecentVersion = appVer;

				// 버전비교 (현재버전 < 최신버전)
				if (CompareVersionStrings(Version, appVer) < 0 && appupdate == AuthProvider.AppUpdateType.RECOMMEND)
				{
					string recommendUpdateTitle = ST.Get("titleUpdateRecommended");
					string recommendUpdateMessage = string.Format(ST.Get("textUpdateRecommended"), appVer);
					string positiveBtnText = recommendUpdateTitle;
					string positiveLabelText = recommendUpdateMessage;
					
					string positiveBtnText2 = ST.Get("updateNow");
					string negativeBtntext = ST.Get("later");

					UI.ShowMessageBox(positiveBtnText, positiveLabelText, positiveBtnText2, null, negativeBtntext, null, null, null, (idx) =>
					{
						if (idx == 0)
						{
							PhoneInterface.ShowWebPage(marketUrl);
						}
						else
						{
							ay.SetDone();
						}
					});
				}
				else if (CompareVersionStrings(Version, appVer) < 0 && appupdate == AuthProvider.AppUpdateType.FORCE)
				{
					string updateTitle = ST.Get("titleUpdateForce");
					string updateMessage = string.Format(ST.Get("textUpdateForce"), appVer);
					
					UI.ShowMessageBox(updateTitle, updateMessage, null, null, null, null, null, null, (idx) =>
					{
						PhoneInterface.ShowWebPage(marketUrl);
					});
				}
				else
				{
					ay.SetDone();
				}
			}
		});
		return ay;
	}

	/// <summary>
	/// Input stays blocked until MainMenuPanel has appeared and this panel is removed. Family info
	/// and the chat list are fetched first when the account is in a family that needs them.
	/// </summary>
	public static void MoveToMain()
	{
		UI.BlockInput();
		if (FamilyManager.IsJoinFamily() && FamilyManager.NeedRecieveFamilyInfo())
		{
			new Packet.FamilyInfoGet(GameData.Account.fId).Send((d) => 
				{
					FamilyManager.SetMyFamilyInfo(d.family, d.memberMap);
					FamilyManager.RecieveChatList(()=> 
						{
							_MoveToMain();
						});
				});
		}
		else
		{
			_MoveToMain();
		}
	}

	static void _MoveToMain()
	{
		// Preloads the current character's "stand" costume assets so the main menu opens with them
		// cached.
		AvatarDataHolder holder = AvatarDataHolder.Make(GameData.Character.GetCostumeHolder(), "stand");
		MonoSingleton<CachedAsset>.instance.AddRequest(holder.GetDefaultAssetNames());

		MonoSingleton<CachedAsset>.instance.LoadAsync(() =>
		{
			UI.Appear<MainMenuPanel>(p => { p.Init(); }, null, p =>
			{
				UI.RemovePanelInStack<LoginPanel>();
				UI.UnblockInput();
			});
		});
	}

	public void MoveToCharacterSelect()
	{
		// An empty account name sends the player to StartStoryPanel. Otherwise every character's
		// stand assets are cached before CharacterSelectPanel appears.
		if (loginReceiveData.account.name.IsNullOrEmpty())
		{
			UI.Appear<StartStoryPanel>(null, null, null, true);
		}
		else
		{
			foreach (CCharacter character in loginReceiveData.characters)
			{
				AvatarDataHolder holder = AvatarDataHolder.Make(character.GetCostumeHolder(), "stand");
				MonoSingleton<CachedAsset>.instance.AddRequest(holder.GetDefaultAssetNames());
			}

			MonoSingleton<CachedAsset>.instance.LoadAsync(() =>
			{
				UI.Appear<CharacterSelectPanel>(null, null, null, true);
			});
		}
	}

	public void ShowTermsDialogIfNeeded(Action onSuccess, Action onDisagreed)
	{
		PhoneInterface.authProvider.ShowTerms(onSuccess, onDisagreed);
	}

	/// <summary>
	/// Editor context-menu check that loads costume info for each costume without dyeCnt, replacing
	/// a null p with an empty list, then evaluates every taste-catch condition set against that
	/// list.
	/// </summary>
	[ContextMenu("ValidateCostumeDefAndTasteCatchConditions")]
	public void ValidateCostumeDefAndTasteCatchConditions()
	{
		List<CostumeInfo> costumes = new List<CostumeInfo>();
		foreach (var pair in Def.costumeDefinition.costumes)
		{
			if (pair.Value.dyeCnt.IsNullOrEmpty())
			{
				string file = pair.Key;
				TextAsset textAsset = ABManager.LoadAsset(file + ".txt") as TextAsset;
				CostumeInfo costumeInfo = JsonMapper.Deserialize<CostumeInfo>(textAsset.text);
				
				// C_SK_CN00000208 CN is null
				if (costumeInfo.p == null)
				{
					costumeInfo.p = new List<string>();
				}

				costumes.Add(costumeInfo);
			}
		}

		foreach (var pair in Def.tasteCatchDefinition.conditions)
		{
			var conds = pair.Value;
			Def.costumeDefinition.IsConditionSatisfied(costumes, conds);
		}
	}

	[ContextMenu("ValidateCostumeDefCategory")]
	public void ValidateCostumeDefCategory()
	{
		// Used as a set of the distinct costume type strings.
		Dictionary<string, bool> a = new Dictionary<string, bool>();
		foreach (KeyValuePair<string, CostumePrototype> pair in Def.costumeDefinition.costumes)
		{
			if (!a.ContainsKey(pair.Value.type))
			{
				a[pair.Value.type] = true;
			}
		}

		foreach (var pair in a)
		{
			if (!Def.costumeDefinition.category.ContainsKey(pair.Key))
			{
			}
		}
	}

	[ContextMenu("ValidateMaxStatRatioByItemPart")]
	public void ValidateMaxStatRatioByItemPart()
	{
		// Collects the distinct costume types again, here to compare against
		// maxStatRatioByItemPart keys.
		Dictionary<string, bool> a = new Dictionary<string, bool>();
		foreach (KeyValuePair<string, CostumePrototype> pair in Def.costumeDefinition.costumes)
		{
			if (!a.ContainsKey(pair.Value.type))
			{
				a[pair.Value.type] = true;
			}
		}
		
		foreach (var pair in a)
		{
			if (!Def.singleModeDefinition.maxStatRatioByItemPart.ContainsKey(pair.Key))
			{
			}
		}
	}

	[ContextMenu("ValidateConditions")]
	public void ValidateConditions()
	{
		// Merges stages from both the _w and _m definitions so each bonus condition is looked up
		// in both condition tables.
		var tasteCatchDefinition_wms = new List<Pair<string, TasteCatchStagePrototype>>();
		{
			foreach (var pair in Def.tasteCatchDefinition_w.tasteCatchs)
			{
				tasteCatchDefinition_wms.Add(new Pair<string, TasteCatchStagePrototype>(pair.Key, pair.Value));
			}
			foreach (var pair in Def.tasteCatchDefinition_m.tasteCatchs)
			{
				tasteCatchDefinition_wms.Add(new Pair<string, TasteCatchStagePrototype>(pair.Key, pair.Value));
			}
		}

		foreach (var stages in tasteCatchDefinition_wms)
		{
			var bonus = stages.Second.bonusScore;
			foreach (var cond in bonus)
			{
				var name = stages.First;
				var condition = cond.cond;
				if (!Def.tasteCatchDefinition_m.conditions.ContainsKey(condition))
				{
					if (!Def.tasteCatchDefinition_w.conditions.ContainsKey(condition))
					{
					}
				}
			}
		}
	}
}
