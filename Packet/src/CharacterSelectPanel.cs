/*
 * Shows two character slots, each either a stored character (select button and name) or an empty
 * slot (create button), with a 3D avatar for each slot. InitLazyLoad sets which buttons are
 * visible and fills the names. It loads two default costumes and queues one avatar per slot: the
 * stored character's costume, or the default female or male costume. OnLazyLoadDone then places
 * and animates both avatars, registers stored characters as main avatars, and installs the
 * push-notification callback. Avatars are removed when the panel is covered without keeping
 * activity, and again when it finishes disappearing.
 */
using System;
using Seltaria;
using Seltaria.Callback;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class CharacterSelectPanel : PanelContext
{
	#region variable
	/// for avatar 
	[SerializeField]
	private AvatarContext _avatarContext;

	[SerializeField]
	private List<Button> _firstCharacterButton;

	[SerializeField]
	private List<Button> _secondCharacterButton;

	[SerializeField]
	private Text _firstCharacterName;

	[SerializeField]
	private Text _secondCharacterName;

	private NPCCostumeInfo npc_w;
	private NPCCostumeInfo npc_m;

	public bool isTutorialMode = false;

	#endregion
	#region constructor
	/// <summary>
	/// Tells the base panel to hide the status bar and to treat this panel as opaque fullscreen.
	/// </summary>
	public CharacterSelectPanel()
	{
		_showStatusBar = false;
		_opaqueFullscreen = true;
	}
	#endregion
	#region override
	/// <summary>
	/// On this panel the hardware back key asks whether to quit the application. Returning true
	/// reports the key as handled.
	/// </summary>
	public override bool OnHardwareBack(Action action = null)
	{
		UI.ShowMessageBoxST("GameQuitConfirm", () => {
			Application.Quit();
		}, true);
		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		// The avatar context must be initialised here, before InitLazyLoad adds avatars to it.
		_avatarContext.Init(0, false);
	}

	public override bool IsLogicalMasterPanel()
	{
		return true;
	}

	protected override void OnCovered(bool keepActivity)
	{
		base.OnCovered(keepActivity);

		// When the panel is covered but kept active, the avatars stay loaded so they can show
		// again on uncover.
		if (keepActivity == false)
		{
			// 비활성화할 때만
			_avatarContext.RemoveAvatarAll();
		}
	}

	protected override void OnDisappearFinish()
	{
		base.OnDisappearFinish();

		// 소멸되면 무조건
		_avatarContext.RemoveAvatarAll();
	}

	#region for LazyLoading
	protected override IEnumerator InitLazyLoad(bool appearing)
	{
		// Clears the avatar manager's state before this panel registers its own main avatars in
		// OnLazyLoadDone.
		MonoSingleton<AvatarManager>.instance.Clear();
		_avatarContext.RemoveAvatarAll();

		// for button active
		_firstCharacterButton[0].gameObject.SetActive(GameData.MyCharacters.Count > 0);
		_firstCharacterButton[1].gameObject.SetActive(GameData.MyCharacters.Count == 0);
		// Index 0 of each button list is the select button and index 1 is the create button. With
		// one stored character, the first slot shows select and the second slot shows create.
		_secondCharacterButton[0].gameObject.SetActive(GameData.MyCharacters.Count > 1);
		_secondCharacterButton[1].gameObject.SetActive(GameData.MyCharacters.Count <= 1);

		if (GameData.MyCharacters.Count > 0)
		{
			_firstCharacterName.text = GameData.MyCharacters[0].name;
		}

		if (GameData.MyCharacters.Count > 1)
		{
			_secondCharacterName.text = GameData.MyCharacters[1].name;
		}

		// Both default costumes are read on every lazy load, even when neither slot is empty.
		TextAsset init_w = ABManager.LoadAsset("Init_dress_w", typeof(TextAsset)) as TextAsset;
		npc_w = JsonMapper.Deserialize<NPCCostumeInfo>(init_w.text);
		TextAsset init_m = ABManager.LoadAsset("Init_dress_m", typeof(TextAsset)) as TextAsset;
		npc_m = JsonMapper.Deserialize<NPCCostumeInfo>(init_m.text);

		_avatarContext.RemoveAvatarAll();
		var dataList = new List<AvatarDataHolder>();
		// 일단 2개
		for (int i = 0; i < 2; ++i)
		{
			if (GameData.MyCharacters.Count > i)
			{
				// Slot i takes stored character i, so the list order of MyCharacters decides which
				// slot a character appears in.
				AvatarDataHolder dataHolder = AvatarDataHolder.Make(GameData.MyCharacters[i].GetCostumeHolder(), "stand");
				dataList.Add(dataHolder);
			}
			else
			{
				// An empty slot 0 always shows the female default and an empty slot 1 the male
				// default. With one stored character, slot 1 shows npc_m.
				dataList.Add(AvatarDataHolder.Make(i == 0 ? npc_w : npc_m));
			}
		}
		// Avatars are added in slot order, so context index 0 and 1 match slots 0 and 1 when
		// OnLazyLoadDone reads them.
		yield return _avatarContext.AddAvatar(dataList, false);
	}

	protected override IEnumerator OnLazyLoadDone()
	{
		yield return base.OnLazyLoadDone();

		if (_avatarContext.GetAvatar(0) != null)
		{
			// 첫번째 여자캐릭터.          
			_avatarContext.GetAvatar(0).IKLookAt = true;

			// The idle clip is the first clip of the loaded holder. If the holder is missing, the
			// idle is set to null instead.
			AnimationClipHolder animHolder = ABManager.LoadAsset<AnimationClipHolder>("a_w_stand_young05.fbx");
			if (animHolder != null)
			{
				var animList = animHolder.animationClips;
				_avatarContext.GetAvatar(0).EmotionAnimationController.SetIdle(animList[0]);
			}
			else
			{
				_avatarContext.GetAvatar(0).EmotionAnimationController.SetIdle(null);
			}

			// Fixed placement for slot 0 in the avatar scene; slot 1 uses its own values below.
			_avatarContext.GetAvatar(0).transform.localPosition = new Vector3(0.1f, -0.1f, 3.44f);
			_avatarContext.GetAvatar(0).transform.localEulerAngles = new Vector3(0, 320, 0);
			_avatarContext.GetAvatar(0).ResetJiggleBones();
		}

		if (_avatarContext.GetAvatar(1) != null)
		{
			// 두번째 남자 캐릭터.
			_avatarContext.GetAvatar(1).IKLookAt = true;

			AnimationClipHolder animHolder = ABManager.LoadAsset<AnimationClipHolder>("a_m_jason_01.fbx");
			if (animHolder != null)
			{
				var animList = animHolder.animationClips;
				_avatarContext.GetAvatar(1).EmotionAnimationController.SetIdle(animList[0]);
			}
			else
			{
				_avatarContext.GetAvatar(1).EmotionAnimationController.SetIdle(null);
			}

			_avatarContext.GetAvatar(1).transform.localPosition = new Vector3(-0.2f, 0.07f, -1.5f);
			_avatarContext.GetAvatar(1).transform.localEulerAngles = new Vector3(0, 30, 0);
			_avatarContext.GetAvatar(1).ResetJiggleBones();
		}

		for (int i = 0; i < 2; ++i)
		{
			if (GameData.MyCharacters.Count > i)
			{
				// Only slots holding a stored character are registered, under that character's
				// gender; default costume avatars are never registered.
				MonoSingleton<AvatarManager>.instance.SetMainAvatar(GameData.MyCharacters[i].gender, _avatarContext.GetAvatar(i));
			}
		}

		// The callback is installed again on each lazy load. When a push asks for it, gifts are
		// refreshed first and a message box is shown only after the refresh request finishes.
		Seltaria.SeltariaSDK.Instance.SetPushArrivedCallback((bool needRefreshGiftbox, Dictionary<string, object> pushRawData) => 
		{
			if (needRefreshGiftbox)
			{
				Util.RunIfAsyncRequestDone(MonoSingleton<GlobalSingleton>.instance, CSeltariaGiftInventory.RefreshSeltariaGifts(), b => {
					if (pushRawData != null && pushRawData.ContainsKey("msg")) // 이미 도착한 patigift를 갱신할 때 들어온 push; 뛰워줌
					{
						// The push's "msg" value is inserted into the localized text as format
						// argument {0}.
						string title = ST.Get("titleAlarmPushPresent");
						string msg = string.Format(ST.Get("textAlarmPushPresent"), pushRawData["msg"]);
						UI.ShowMessageBox(title, msg);
					}
					else
					{
						UI.ShowMessageBoxST("GiftRecvedFromAdmin", null, false);
					}
				});
			}
		});
	}
	#endregion
	#endregion

	#region action (NGUI bugfix)
	/// <summary>
	/// slotIdx must index an existing stored character. Input stays blocked until the server
	/// answers, and success moves straight to the main screen.
	/// </summary>
	public void OnClickCharacterSelect(int slotIdx)
	{
		UI.BlockInput();
		new Packet.CharacterSelect(GameData.MyCharacters[slotIdx]).Send(
			receiveData =>
		{
			UI.UnblockInput();
			LoginPanel.MoveToMain();
		},
			(errorCode, errorMessage) =>
		{
			// Errors only release the input block; the panel stays as it is.
			UI.UnblockInput();
			return false;
		});
	}

	public void OnClickCharacterCreate(int slotIdx)
	{
		// 스테이지 조건 체크.
		if (slotIdx != 0)
		{
			// Creating in the second slot needs the first character to have cleared the stage
			// given by maleAvailableStageNum. That number is converted into three parts that
			// identify the stage. With no stored character, the check fails and a notice with
			// those three parts is shown.
			int stageNum = Def.generalDefinition.maleAvailableStageNum;
			List<int> stageInfo = CSingleModeDefinition.ConvertStagePK(stageNum);
			bool option = GameData.MyCharacters.Count > 0 && GameData.MyCharacters[0].IsClearSingleModeStage(stageInfo[0], stageInfo[1], stageInfo[2]);

			// 조건 부적합.
			if (!option)
			{
				string msg = string.Format(ST.Get("textNotAvailableCreateMan"), stageInfo[0], stageInfo[1], stageInfo[2]);
				OverlayIconManager.Instance.ShowSimpleNotice(msg);
				return;
			}

			// Slot 0 opens the creator with Gender.w; any other slot opens it with Gender.m.
			UI.Appear<CharacterCreatePanel>(p => p.Init(slotIdx == 0 ? Gender.w : Gender.m), null, null, true);
		}
		else
		{
			UI.Appear<CharacterCreatePanel>(p => p.Init(slotIdx == 0 ? Gender.w : Gender.m), null, null, true);
		}
	}
	#endregion
}
