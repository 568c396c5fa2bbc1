/*
 * Drives the enquete main screen: when it appears it caches the current schedule entry, then its
 * lazy-load step loads avatars, sets buttons and helper text from the enquete state, and starts a
 * countdown. If the account picked an entry within the current enquete day, one avatar built from
 * that pick is shown; otherwise every example avatar of the current entry (or, outside playing
 * time, the next entry) is loaded, minus some hand and shoulder parts. When the countdown ends the
 * panel either reloads fully, if the schedule entry changed, or refreshes and restarts the timer.
 * Each frame, Update spins the camera root when the active directing asks for Y rotation.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EnqueteMainPanel : PanelContext, IAvatarVisibleControllable 
{
	[SerializeField] private AvatarContext _avatarContext;
	[SerializeField] private RemainTimeCounter _labelRemainTime;

	[SerializeField] private Text _enqueteConceptText;

	[SerializeField] private GameObject _startBtnObj;
	[SerializeField] private GameObject _rewardGetBtnObj;
	[SerializeField] private Text _rewardGetBtnDisableText;

	[SerializeField] private GameObject _ellyHelperObj;
	[SerializeField] private Text _ellyHelperText;
	[SerializeField] private Transform _camRoot;

	/// <summary>
	/// Schedule entry in use; set on appear and replaced when the countdown expires, and compared
	/// by reference to detect a new entry.
	/// </summary>
	private EnqueteShcedulePrototype enqueteInfo = null;

	/// <summary>
	/// Costume data for the avatars on screen; rebuilt on each avatar load.
	/// </summary>
	private List<AvatarDataHolder> avatarDataHolders = new List<AvatarDataHolder>();

	public override bool IsLogicalMasterPanel()
	{
		return true;
	}

	protected override void OnAppearStart()
	{
		base.OnAppearStart();

		enqueteInfo = Def.enqueteDefinition.GetCurrentEnqueteInfo();
		// Hides the helper bubble until RefreshUI chooses a message for the state.
		ShowEllyHelper(string.Empty);
	}

	protected override void OnCovered(bool keepActivity)
	{
		base.OnCovered(keepActivity);
		
		// Avatars are hidden only when the covering panel does not keep this one active;
		// OnUncoverStart shows them again.
		if (!keepActivity)
		{
			SetAvatarVisible(false);
		}
	}

	protected override void OnUncoverStart(bool fromOpaqueFullScreen)
	{
		base.OnUncoverStart(fromOpaqueFullScreen);
				
		SetAvatarVisible(true);
	}
	
	protected override void OnDisappearFinish()
	{
		base.OnDisappearFinish();

		// Drops all avatars so the next appearance loads them fresh.
		_avatarContext.RemoveAvatarAll();
	}

	protected override void Awake()
	{
		base.Awake();

		// The avatar context is initialised once here, before any load adds avatars to it.
		_avatarContext.Init();
	}

	public void OnClickStart()
	{
		UI.Appear<EnqueteSelectPanel>(
		(p) => {
			p.Init(enqueteInfo);
		});
	}

	public void OnClickShowResult()
	{
		// Fetches results first, then opens the result panel with the cached entry and the
		// response's rank map.
		new Packet.EnqueteResultGet().Send((ret) =>
		{
			UI.Appear<EnqueteResultPanel>(
				(p) => {
					p.Init(enqueteInfo, ret.rankMap);
				}
			);
		});
	}

	private void InitTimers()
	{
		_labelRemainTime.gameObject.SetActive(true);

		DateTime targetDateTime;
		// While the enquete is running the countdown targets the end clock; otherwise it targets
		// the next start clock.
		if (Def.enqueteDefinition.IsEnquetePlayingTime())
		{
			//마감시간
			targetDateTime = Util.GetNextDtmFromFixedHour(Def.enqueteDefinition.endClock); 
		}
		else
		{
			//다음 시작시간
			targetDateTime = Util.GetNextDtmFromFixedHour(Def.enqueteDefinition.startClock);
		}

		_labelRemainTime.Init
		(
			targetDateTime, 
			(ts, txt) => txt.text = string.Format(ST.Get("remainTimeStringFormat"), ST.GetFormattedRemainTime(ts)),
			(txt) => {
				// On expiry the entry is fetched again; a different reference means the schedule
				// moved on and avatars, titles and directing must be rebuilt.
				var prevEnqueteInfo = enqueteInfo;
				enqueteInfo = Def.enqueteDefinition.GetCurrentEnqueteInfo();//엔퀘이트 새로우 부르는 타이밍
				
				if(prevEnqueteInfo != enqueteInfo) 
				{
					StartCoroutine(InitLazyLoadStart(true));
				}
				else
				{
					// Same entry: only the state-dependent UI is refreshed and a new countdown is
					// started for the next clock boundary.
					RefreshUI();
					InitTimers();
				}
			},
			true
		);
	}

	private void RefreshUI()
	{
		var isPlayingTime = Def.enqueteDefinition.IsEnquetePlayingTime();
		_rewardGetBtnDisableText.text = (isPlayingTime ? ST.Get("EnqueteMain_GetReward") : ST.Get("EnqueteMain_Wait"));
		// Pink is the default timer colour; the waiting states below switch it to grey.
		_labelRemainTime.GetComponent<Text>().color = new Color32(255, 121, 184, 255);//default는 RemainTimeCounter에서 그리긴 함

		ShowEllyHelper(string.Empty);
		// CanJoin shows the start button; every other handled state swaps it for the reward
		// button, which is enabled only outside playing time.
		switch (Def.enqueteDefinition.GetEnqueteState())
		{
			case EnqueteState.CanJoin:
				_startBtnObj.SetActive(true);
				_rewardGetBtnObj.SetActive(false);
				ShowEllyHelper("EnqueteHelp_JoinEnquete");
				break;
			case EnqueteState.WaitJoin:

				_startBtnObj.SetActive(false);
				_rewardGetBtnObj.SetActive(true);

				_rewardGetBtnObj.GetComponent<Button>().interactable = false;
				_labelRemainTime.GetComponent<Text>().color = new Color32(128, 128, 128, 255);
				ShowEllyHelper("EnqueteHelp_WaitNextEnquete");
				break;
			case EnqueteState.WaitResult:

				_startBtnObj.SetActive(false);
				_rewardGetBtnObj.SetActive(true);

				_rewardGetBtnObj.GetComponent<Button>().interactable = !isPlayingTime;
				_labelRemainTime.GetComponent<Text>().color = (isPlayingTime ?  new Color32(128, 128, 128, 255) : new Color32(255, 121, 184, 255));			
				ShowEllyHelper("EnqueteHelp_WaitResult");

				if (!isPlayingTime)
				{
					// Overrides the WaitResult message once playing time is over and the reward
					// can be taken.
					ShowEllyHelper("EnqueteHelp_CanReceiveReward");
				}
				break;
			case EnqueteState.CanReceive:

				_startBtnObj.SetActive(false);
				_rewardGetBtnObj.SetActive(true);

				_rewardGetBtnObj.GetComponent<Button>().interactable = !isPlayingTime;
				_labelRemainTime.GetComponent<Text>().color = (isPlayingTime ?  new Color32(128, 128, 128, 255) : new Color32(255, 121, 184, 255));			
				ShowEllyHelper("EnqueteHelp_CanReceiveReward");
				break;
		}

	}

	private IEnumerator StartAvatarLoading()
	{
		var now = Util.SyncUtcNow;
		// A stored selection counts only if its day difference from now, with startClock as the
		// day boundary, is zero; otherwise the example avatars are shown.
		if (!GameData.Account.selectedEnqueteDT.IsNull() &&  Util.GetDayDiffBasedOnZeroKST(now, GameData.Account.selectedEnqueteDT, Def.enqueteDefinition.startClock) == 0)
		{
		
			// Asset names are the entry's tc plus a two-digit index, so selected index 3 loads
			// "<tc>_03".
			TextAsset txt = ABManager.LoadAsset(string.Format("{0}_{1:00}", enqueteInfo.tc, GameData.Account.selectedEnqueteIdx), typeof(TextAsset)) as TextAsset;
        			
			var npc = JsonMapper.Deserialize<NPCCostumeInfo>(txt.text);

			avatarDataHolders.Clear();			
			// Exactly one holder makes OnAvatarLoadDone take its single-avatar, gender-based
			// directing branch.
			avatarDataHolders.Add(AvatarDataHolder.Make(npc));

			_avatarContext.RemoveAvatarAll();

			yield return _avatarContext.AddAvatar(avatarDataHolders);

			OnAvatarLoadDone(_avatarContext);

			_enqueteConceptText.text = ST.GetContestTitle(enqueteInfo.tc_title);

		}
		else
		{
			
		
			var directingKey = enqueteInfo.directing;

			var directing = Def.avatarUiDirecting.directing[directingKey];

			// The number of example avatars equals the avatar entries in the current entry's
			// directing.
			var EXAMPLE_CNT = directing.avatarData.Length;

			// Outside playing time the title and costume assets come from the next entry, as a
			// preview.
			var isPlayingTime = Def.enqueteDefinition.IsEnquetePlayingTime();
			if (isPlayingTime)
			{
				_enqueteConceptText.text = ST.GetContestTitle(enqueteInfo.tc_title);
			}
			else
			{
				_enqueteConceptText.text = ST.GetContestTitle(Def.enqueteDefinition.GetNextEnqueteInfo().tc_title);
			}

			avatarDataHolders.Clear();
			avatarDataHolders = new List<AvatarDataHolder>();
			
			for (int i = 0; i < EXAMPLE_CNT; i++)
			{
				TextAsset txt;

				if (isPlayingTime)
				{
					txt = ABManager.LoadAsset(string.Format("{0}_{1:00}", enqueteInfo.tc, i), typeof(TextAsset)) as TextAsset;
				}
				else
				{
					txt = ABManager.LoadAsset(string.Format("{0}_{1:00}", Def.enqueteDefinition.GetNextEnqueteInfo().tc, i), typeof(TextAsset)) as TextAsset;
				}			
				
				var npc = JsonMapper.Deserialize<NPCCostumeInfo>(txt.text);


				// Parts to drop are collected and removed after the scan so indices stay valid
				// during the loop.
				List<NPCCostumePrototype> deleteList = new List<NPCCostumePrototype>();
				
				// Loaded prefabs are cached per asset name for this one avatar, so two parts from
				// the same fbx load it once.
				Dictionary<string, GameObject> assetMap = new Dictionary<string, GameObject>();

				for (int j = 0; j < npc.parts.Count; j++)
				{
					// Only the hnl, hnr and sb parts are checked; all other parts are kept as they
					// are.
					if(!(npc.parts[j].partName == "hnl" || 
						npc.parts[j].partName == "hnr" || 
						npc.parts[j].partName == "sb" ))
					{
						continue;

					}
					// A part is dropped when its prefab has a child of that part name carrying
					// LimitHandAndArmInfo.
					if(assetMap.ContainsKey(npc.parts[j].assetName))
					{
						Transform findedPart = assetMap[npc.parts[j].assetName].transform.Find(npc.parts[j].partName);
						if(findedPart != null && findedPart.GetComponent<LimitHandAndArmInfo>() != null)
						{
							deleteList.Add(npc.parts[j]);
						}

					}
					else
					{
						string abName = ABManager.FindAssetBundleNameForAvatarFbx(npc.parts[j].assetName);

						// With no bundle found for the asset, the part is kept unchecked.
						if (abName.IsNullOrEmpty())
						{
							continue;
						}
						var abloadop = ABManager.LoadAssetBundleAsync(abName);
						// Polls once per frame until the bundle, then the fbx asset, finish
						// loading.
						while (abloadop.isDone == false) { yield return 0; }
						var asloadop = ABManager.LoadAssetAsync(abName, npc.parts[j].assetName + ".fbx", null);
						while (asloadop.isDone == false) { yield return 0; }

						var prefab = asloadop.asset as GameObject;

						// A prefab that fails to load is not cached, so a later part with the same
						// asset tries again, and this part is kept.
						if(prefab != null)
						{
							assetMap.Add(npc.parts[j].assetName, prefab);
							Transform findedPart = prefab.transform.Find(npc.parts[j].partName);

							if(findedPart != null && findedPart.GetComponent<LimitHandAndArmInfo>() != null)
							{
								deleteList.Add(npc.parts[j]);
							}
						}
					}
				}

				for (int j = 0; j < deleteList.Count; j++)
				{
					npc.parts.Remove(deleteList[j]);
				}

				avatarDataHolders.Add(AvatarDataHolder.Make(npc));
			}

			_avatarContext.RemoveAvatarAll();

			// AddAvatar is awaited before posing, because OnAvatarLoadDone reads the created
			// avatars.
			yield return _avatarContext.AddAvatar(avatarDataHolders);		

			OnAvatarLoadDone(_avatarContext);


		}
	}

	/// <summary>
	/// Poses loaded avatars: one avatar uses a directing keyed by gender, several use the entry's
	/// directing with avatar i matched to avatarData[i], so that array must be at least as long as
	/// the avatar count. Animations play as keys action0 to actionN-1; a count of 3 plays action0,
	/// action1, action2.
	/// </summary>
	private void OnAvatarLoadDone(AvatarContext _avatarContext, Action callback = null)
	{
		if(_avatarContext.GetCount() == 1)
		{
			LayeredAvatar avatar0 = _avatarContext.GetAvatar(0);

			var avaTypeStr =  (avatar0.gender == Gender.w ? "ad_w_enquete_selected" : "ad_m_enquete_selected");
			AvatarUiDirectingPrototype directing = Def.avatarUiDirecting.directing[avaTypeStr];

			AvatarUIAvatarDirectingPrototype avatarDirectingData = directing.avatarData[0];
			NpcAniPrototype aniData = Def.npcDefinition.npcAnis[avatarDirectingData.ani];
			
			AnimationClipHolder holder = null;
			Dictionary<string, EmotionAnimationClipInfo> sequenceClip = null;
			aniData.GetAnimSequence(out holder, ref sequenceClip, "action", true);

			// The first clip of the holder is the starting clip before the sequence plays.
			avatar0.EmotionAnimationController.Init(holder.animationClips[0], sequenceClip);
			int aniCnt = aniData.GetAniCnt();
			List<string> aniKeyList = new List<string>();
			for (int i = 0; i < aniCnt; ++i)
			{
				aniKeyList.Add(string.Format("action{0}", i));
			}
			avatar0.EmotionAnimationController.PlaySeq(aniKeyList, aniData.type);
			avatar0.transform.localPosition = avatarDirectingData.GetPos();
			avatar0.transform.localEulerAngles = avatarDirectingData.GetRot();
			avatar0.ResetJiggleBones();
			// blockEye turns on IK look-at and locks it so it cannot be changed later.
			if (avatarDirectingData.blockEye)
			{
				avatar0.IKLookAt = true;
				avatar0.IKLookAtChangeLock = true;
			}

			_avatarContext.avatarCamera.transform.localPosition = directing.cam.GetPos();
			_avatarContext.avatarCamera.transform.localEulerAngles = directing.cam.GetRot();
			// Resets the camera root, which Update may have been rotating under a previous
			// directing.
			_camRoot.localEulerAngles = Vector3.zero;
			

		}
		else
		{
			var isPlayingTime = Def.enqueteDefinition.IsEnquetePlayingTime();
			string key;
			if (isPlayingTime) 
			{
				key = enqueteInfo.directing;
			}
			else
			{
				key = Def.enqueteDefinition.GetNextEnqueteInfo().directing;
			}

			AvatarUiDirectingPrototype directing = Def.avatarUiDirecting.directing[key];

			for (int i = 0; i < _avatarContext.GetCount(); i++)
			{
				LayeredAvatar avatar = _avatarContext.GetAvatar(i);
			
				AvatarUIAvatarDirectingPrototype avatarDirectingData = directing.avatarData[i];
				NpcAniPrototype aniData = Def.npcDefinition.npcAnis[avatarDirectingData.ani];
			
				AnimationClipHolder holder = null;
				Dictionary<string, EmotionAnimationClipInfo> sequenceClip = null;
				aniData.GetAnimSequence(out holder, ref sequenceClip, "action", true);
				avatar.EmotionAnimationController.Init(holder.animationClips[0], sequenceClip);
				int aniCnt = aniData.GetAniCnt();
				List<string> aniKeyList = new List<string>();
				for (int j = 0; j < aniCnt; ++j)
				{
					aniKeyList.Add(string.Format("action{0}", j));
				}
				avatar.EmotionAnimationController.PlaySeq(aniKeyList, aniData.type);
				avatar.transform.localPosition = avatarDirectingData.GetPos();
				avatar.transform.localEulerAngles = avatarDirectingData.GetRot();
				avatar.ResetJiggleBones();
				if (avatarDirectingData.blockEye)
				{
					avatar.IKLookAt = true;
					avatar.IKLookAtChangeLock = true;
				}
			}
			
			_avatarContext.avatarCamera.transform.localPosition = directing.cam.GetPos();
			_avatarContext.avatarCamera.transform.localEulerAngles = directing.cam.GetRot();
		}

		// The callback defaults to null and runs only after all posing is done.
		callback.CallIfNotNull();
	}

	/// <summary>
	/// Avatars load first, because RefreshUI and the timer are started only after the loaded set is
	/// in place.
	/// </summary>
	protected override IEnumerator InitLazyLoad(bool appearing)
	{
		
		yield return StartAvatarLoading();

		RefreshUI();

		InitTimers();
	}

	public void SetAvatarVisible(bool isVisible)
	{
		_avatarContext.SetAllAvatarVisible(isVisible);
	}

	public override void InitBackground()
	{
		// The background name comes from the cached entry, so enqueteInfo must be set before this
		// runs.
		_bgName = enqueteInfo.bg;
		
		base.InitBackground();

		// BlockRay(false) 상태에서 투시될 수 있도록 큰 이미지로 교체
		var bgTrans = _bg.transform.Find("bg");
		var rectTrans = bgTrans.GetComponent<RectTransform>();
		rectTrans.sizeDelta = new Vector2(1920.0f, 1920.0f);
	}


	public void ShowEllyHelper(string stKey)
	{
		// An empty key hides the helper; any other key is looked up as localized text.
		if(stKey == string.Empty)
		{
			_ellyHelperObj.SetActive(false);
		}
		else
		{
	
			_ellyHelperObj.SetActive(true);
			_ellyHelperText.text = ST.Get(stKey);
		}
	}

	public void OnClickInfo()
	{
		UI.Appear<EnqueteInformDialog>();
	}

	private void Update()
	{
		string key;

		// Picks the directing key the same way OnAvatarLoadDone does, so the rotation follows the
		// directing that posed the avatars.
		if(_avatarContext.GetCount() == 1)
		{	
			key = (_avatarContext.GetAvatar(0).gender == Gender.w ? "ad_w_enquete_selected" : "ad_m_enquete_selected");
		}
		else
		{
			var isPlayingTime = Def.enqueteDefinition.IsEnquetePlayingTime();
			if (isPlayingTime)
			{
				key = enqueteInfo.directing;
			}
			else
			{
				key = Def.enqueteDefinition.GetNextEnqueteInfo().directing;
			}
		}

		AvatarUiDirectingPrototype directing = Def.avatarUiDirecting.directing[key];
		if(directing.cam.aniType == AvatarUICamDirectingPrototype.AniType.rotY)
		{
			// Turns 36 degrees per second around Y, one full turn every 10 seconds, independent of
			// frame rate.
			_camRoot.Rotate(Vector3.up * 36.0f * Time.deltaTime);
		}
	}
}
