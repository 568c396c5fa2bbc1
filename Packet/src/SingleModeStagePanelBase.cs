/*
 * Plays a single-mode stage's scripted NPC conversation by stepping through npcAction.actions one
 * at a time. Each line is shown in a speaker balloon while the code places the avatars, camera,
 * background crop and effects, and plays a voice clip when one is available. Init stores the stage
 * identifiers and InitBackground prepares the background and effect layer. InitLazyLoad builds one
 * avatar slot per visible character, and OnLazyLoadDone maps the slots to avatars and starts the
 * _ProcessNpcAni coroutine. The click handlers only set the nextBtnPressed and storySkip flags,
 * which the coroutine polls every frame; npcAction must be assigned before InitLazyLoad runs.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;

public class SingleModeStagePanelBase : PanelContext
{
	[SerializeField]
	public AvatarContext _avatarContext;
	[SerializeField]
	Text _labelNpcTalkStatic;
	[SerializeField]
	TextTyping _textTypingNpc;
	[SerializeField]
	GameObject _nextTextNpc;
	[SerializeField]
	Text _labelNpcName;
	[SerializeField]
	Text _labelChrTalkStatic;
	[SerializeField]
	TextTyping _textTypingChr;
	[SerializeField]
	GameObject _nextTextChr;
	[SerializeField]
	Text _labelChrName;
	[SerializeField]
	Text _labelMngTalkStatic;
	[SerializeField]
	TextTyping _textTypingManager;
	[SerializeField]
	GameObject _nextTextManager;
	[SerializeField]
	Transform _effectBgRoot;
	[SerializeField]
	public Button _btnNext;

	public SingleModeStagePrototype stage;
	public int chapterIdx;
	public int npcIdx;
	public int stageNum;
	/// <summary>
	/// Script played by _ProcessNpcAni; each action supplies chr1/chr2, ani1/ani2, speaker, txt,
	/// effect and a directing key.
	/// </summary>
	protected NpcActionPrototype npcAction;
	/// <summary>
	/// Set by OnClickNext or OnClickSkipStory, polled by _ProcessNpcAni while it waits on a line,
	/// and reset to false after each line.
	/// </summary>
	private bool nextBtnPressed = false;
	private TextTyping currentTextTyping;
	private GameObject currentNextText;
	private GameObject effectBg;
	/// <summary>
	/// When set, the next loop pass jumps straight to the last action without waiting for a click.
	/// </summary>
	private bool storySkip = false;
	/// <summary>
	/// Per character key, the index of the next "action" clip to queue; it grows by each
	/// animation's clip count across the whole conversation.
	/// </summary>
	private Dictionary<string, int> aniSeqMap;
	/// <summary>
	/// Character key to avatar slot, numbered 0, 1, 2… in the order each key is first found visible
	/// in the script.
	/// </summary>
	private Dictionary<string, int> avatarSlotMap = new Dictionary<string, int>();
	private Dictionary<string, LayeredAvatar> avatarMap = new Dictionary<string, LayeredAvatar>();

	protected override void OnAppearStart ()
	{
		base.OnAppearStart();
		UI.HideStatusBar();
	}

	/// <summary>
	/// Keeps sound effects playing when the covered panel keeps its activity; the effect layer is
	/// destroyed either way.
	/// </summary>
	protected override void OnCovered (bool keepActivity)
	{
		base.OnCovered(keepActivity);
		if (effectBg != null)
		{
			GameObject.Destroy(effectBg);
		}
		if (!keepActivity)
		{
			SoundManager.StopEFS();
		}
	}
	
	protected override void OnDisappearFinish ()
	{
		base.OnDisappearFinish();
		_avatarContext.RemoveAvatarAll();
		if (effectBg != null)
		{
			GameObject.Destroy(effectBg);
		}
		SoundManager.StopEFS();
	}

	protected override void Awake ()
	{
		base.Awake();
		_avatarContext.Init(0, false, 0, 0);
	}

	public virtual void Init (SingleModeStagePrototype stage, int chapterIdx, int npcIdx, int stageNum)
	{
		this.stage = stage;
		this.chapterIdx = chapterIdx;
		this.npcIdx = npcIdx;
		this.stageNum = stageNum;
	}

	protected override System.Collections.IEnumerator InitLazyLoad (bool appearing)
	{
		if (_btnNext != null)
		{
			_btnNext.gameObject.SetActive(true);
		}
		if (_labelNpcTalkStatic != null)
		{
			_labelNpcTalkStatic.transform.parent.gameObject.SetActive(false);
		}
		if (_labelChrTalkStatic != null)
		{
			_labelChrTalkStatic.transform.parent.gameObject.SetActive(false);
		}
		if (_labelMngTalkStatic != null)
		{
			_labelMngTalkStatic.transform.parent.gameObject.SetActive(false);
		}
		int avatarNum = 0;
		avatarSlotMap.Clear();
		avatarMap.Clear();
		_avatarContext.RemoveAvatarAll();
		List<AvatarDataHolder> avatarDataHolders = new List<AvatarDataHolder>();
		// Scans every action's chr1 and chr2, so a character visible in any action gets exactly
		// one avatar, even if it is hidden in earlier actions.
		for (int i = 0; i < npcAction.actions.Count; i++)
		{
			NpcActionEnumPrototype naep = npcAction.actions[i];
			for (int j = 1; j <= 2; j++)
			{
				string key = naep.GetField<string>("chr"+j.ToString());
				if (!avatarSlotMap.ContainsKey(key))
				{
					NpcActionDirectingCharacterPrototype dirChrData = Def.npcDefinition.npcActionDirecting[naep.directing].GetField<NpcActionDirectingCharacterPrototype>("chr"+j.ToString());
					// "elly" never gets an avatar and is shown through the manager balloon
					// instead; "me" uses the player's own costume, and any other key loads
					// "<key>.txt" as costume JSON.
					if (dirChrData.vis && key != "elly")
					{
						if (key == "me")
						{
							avatarDataHolders.Add(AvatarDataHolder.Make(GameData.Character.GetCostumeHolder(), "stand", false));
						}
						else
						{
							TextAsset characterJson = MonoSingleton<CachedAsset>.instance.GetAssetNow<TextAsset>(AssetWhere.AssetBundle, key + ".txt");
							NPCCostumeInfo npcInfo = JsonMapper.Deserialize<NPCCostumeInfo>(characterJson.text);
							avatarDataHolders.Add(AvatarDataHolder.Make(npcInfo));
						}
						// The post-increment keeps slot numbers in the same order as
						// avatarDataHolders, which GetAvatar(slot) in OnLazyLoadDone relies on.
						avatarSlotMap[key] = avatarNum++;
					}
				}
			}
		}
		yield return _avatarContext.AddAvatar(avatarDataHolders, false);
	}

	protected override System.Collections.IEnumerator OnLazyLoadDone ()
	{
		yield return base.OnLazyLoadDone();
		// Runs after the avatars are added, so slot indices resolve to live LayeredAvatar objects.
		foreach (KeyValuePair<string, int> item in avatarSlotMap)
		{
			avatarMap[item.Key] = _avatarContext.GetAvatar(item.Value);
		}
		// 현재 챕터 음성 리소스까지 다 받아봤으면 다른 리소스 받는 건 기다리지 않음
		int loadedVoiceChapter = Mathf.Max(GameData.Character.gender == Gender.w ? Def.generalDefinition.preloadVoiceChapter_w : Def.generalDefinition.preloadVoiceChapter_m, PlayerPrefs.GetInt("loadedVoiceChapter_" + GameData.Character.gender.ToString()));
		// Example: with a preload chapter of 3 and a stored value of 5, chapters up to 5 wait here
		// each frame until "voice.{gender}chapter{n}" is loaded; later chapters start at once.
		if (chapterIdx <= loadedVoiceChapter)
		{
			ABManager.ABOperationPool<string, ABManager.ABLoadAssetBundleOperation> assetNameToAssetBundleRequest = new ABManager.ABOperationPool<string, ABManager.ABLoadAssetBundleOperation>();
			string voiceAssetName = string.Format("voice.{0}chapter{1}", GameData.Character.gender, chapterIdx);
			assetNameToAssetBundleRequest.Add(voiceAssetName, ABManager.LoadAssetBundleAsync(voiceAssetName));
			while (!assetNameToAssetBundleRequest.isDone)
			{
				yield return 0;
			}
		}
		// Started only after the avatar map and the voice bundle are ready.
		StartCoroutine(_ProcessNpcAni());
	}

	/// <summary>
	/// Returns null for "elly" and for keys that are never visible, because InitLazyLoad adds
	/// neither to the map.
	/// </summary>
	protected LayeredAvatar GetAvatar (string chrKey)
	{
		if (avatarMap.ContainsKey(chrKey))
		{
			return avatarMap[chrKey];
		}
		return null;
	}

	protected virtual System.Collections.IEnumerator _ProcessNpcAni ()
	{
		aniSeqMap = new Dictionary<string, int>();
		nextBtnPressed = false;
		NpcPrototype npcInfo = Def.npcDefinition.npcs[stage.npc];

		// Each avatar's controller is initialised with the first clip of its own "action"
		// sequence, and its clip counter starts at 0.
		foreach (KeyValuePair<string, LayeredAvatar> avatarInfo in avatarMap)
		{
			Dictionary<string, EmotionAnimationClipInfo> dicEmotionClip = null;
			List<AnimationClip> clips = null;
			npcAction.GetAnimSequence(out clips, out dicEmotionClip, "action", avatarInfo.Key);
			avatarInfo.Value.EmotionAnimationController.Init(clips[0], dicEmotionClip);
			aniSeqMap[avatarInfo.Key] = 0;
		}
		List<string> prevChrKeys = new List<string>();
		for (int i = 0; i < npcAction.actions.Count; i++)
		{
			SoundManager.StopEFS();
			// The skip sets i to the last index and marks the line as already advanced; the text
			// and effect setup below is bypassed, but directing still runs.
			if (storySkip)
			{
				i = npcAction.actions.Count - 1;
				nextBtnPressed = true;
				storySkip = false;
			}
			else
			{
				string storyStr = string.Format(ST.GetNpcActionsText(npcAction.actions[i].txt), 
						GameData.Character.name, 
						ST.GetNpcName(stage.npc, CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum), i),
						GameData.Account.name);

				currentTextTyping = null;
				currentNextText = null;
				// Speaker 1 uses the character balloon named from chr1, 2 uses the NPC balloon
				// named from chr2, and 3 uses the manager balloon with no name; any other value
				// leaves no typing target.
				switch (npcAction.actions[i].speaker)
				{
				case 1: // user?
					_labelChrTalkStatic.transform.parent.gameObject.SetActive(true);
					_labelNpcTalkStatic.transform.parent.gameObject.SetActive(false);
					_labelMngTalkStatic.transform.parent.gameObject.SetActive(false);
					_labelChrTalkStatic.text = storyStr;
					_labelChrName.text = GetTalkBalloonName(npcAction.actions[i].chr1, i);
					currentTextTyping = _textTypingChr;
					currentNextText = _nextTextChr;
					if (currentNextText)
					{
						currentNextText.SetActive(false);
					}
					break;
				case 2: // npc
					_labelChrTalkStatic.transform.parent.gameObject.SetActive(false);
					_labelNpcTalkStatic.transform.parent.gameObject.SetActive(true);
					_labelMngTalkStatic.transform.parent.gameObject.SetActive(false);
					_labelNpcTalkStatic.text = storyStr;
					_labelNpcName.text = GetTalkBalloonName(npcAction.actions[i].chr2, i);
					currentTextTyping = _textTypingNpc;
					currentNextText = _nextTextNpc;
					if (currentNextText)
					{
						currentNextText.SetActive(false);
					}
					break;
				case 3: // manager
					_labelChrTalkStatic.transform.parent.gameObject.SetActive(false);
					_labelNpcTalkStatic.transform.parent.gameObject.SetActive(false);
					_labelMngTalkStatic.transform.parent.gameObject.SetActive(false);
					_labelMngTalkStatic.transform.parent.gameObject.SetActive(true);
					_labelMngTalkStatic.transform.parent.GetComponent<Image>().enabled = true;
					_labelMngTalkStatic.text = storyStr;
					currentTextTyping = _textTypingManager;
					currentNextText = _nextTextManager;
					if (currentNextText)
					{
						currentNextText.SetActive(false);
					}
					break;
				}
				// The static label and the typing component both receive the formatted line.
				if (currentTextTyping != null)
				{
					currentTextTyping.SetText(storyStr);
				}
				if (_effectBgRoot != null)
				{
					// Only the child whose name equals the action's effect is left active; an
					// empty effect hides all of them.
					for (int j = 0; j < _effectBgRoot.childCount; j++)
					{
						Transform child = _effectBgRoot.GetChild(j);
						child.gameObject.SetActive(child.name == npcAction.actions[i].effect);
					}
				}
				// The effect layer exists only when InitBackground found _effectBgRoot. "memory"
				// shows a flat memorial color, and any other effect shows the texture
				// "SingleEffectBG_<effect>".
				if (effectBg != null)
				{
					effectBg.SetActive(!npcAction.actions[i].effect.IsNullOrEmpty());
					if (!npcAction.actions[i].effect.IsNullOrEmpty())
					{
						if (npcAction.actions[i].effect == "memory")
						{
							effectBg.GetComponent<RawImage>().texture = null;
							effectBg.GetComponent<RawImage>().color = Def.npcDefinition.GetMemorialBackColor();
						}
						else
						{
							effectBg.GetComponent<RawImage>().texture = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, "SingleEffectBG_" + npcAction.actions[i].effect);
							effectBg.GetComponent<RawImage>().color = Color.white;
						}
					}
					// 그냥 백그라운드에 붙어있는 이펙트들 제어
					Transform tf = _bg.transform;
					for (int j = 0, j_max = tf.childCount; j < j_max; j++)
					{
						Transform tfChild = tf.GetChild(j);
						// Background children named with the "Eff_" prefix are visible only while
						// the action has no effect.
						if (tfChild.name.Length > 5 && tfChild.name.Substring(0, 4) == "Eff_")
						{
							tfChild.gameObject.SetActive(npcAction.actions[i].effect.IsNullOrEmpty());
						}
					}
				}
			}
			NpcActionDirectingPrototype directing = Def.npcDefinition.npcActionDirecting[npcAction.actions[i].directing];
			// An avatar is shown only if it is chr1 or chr2 of this action and its directing entry
			// is visible.
			foreach (KeyValuePair<string, LayeredAvatar> item in avatarMap)
			{
				item.Value.gameObject.SetActive(item.Key == npcAction.actions[i].chr1 && directing.chr1.vis || 
					item.Key == npcAction.actions[i].chr2 && directing.chr2.vis);
			}
			for (int j = 1; j <= 2; j++)
			{
				NpcActionDirectingCharacterPrototype chrData = directing.GetField<NpcActionDirectingCharacterPrototype>("chr"+j.ToString());
				if (chrData.vis)
				{
					string chrName = npcAction.actions[i].GetField<string>("chr"+j.ToString());
					// "elly" has no avatar, so the manager balloon is activated instead; unless
					// the manager is speaking, its frame image is disabled and its text cleared.
					if (chrName != "elly")
					{
						NpcAniPrototype npcAni = Def.npcDefinition.npcAnis[npcAction.actions[i].GetField<string>("ani"+j.ToString())];
						// The appear flag is true when the character was not shown in the previous
						// action, and it selects a 0-second rather than a 0.5-second value in
						// PlaySeq.
						StartCoroutine(ApplyDirectingData(chrData, npcAni, GetAvatar(chrName), chrName, !prevChrKeys.Contains(chrName)));
					}
					else
					{
						_labelMngTalkStatic.transform.parent.gameObject.SetActive(true);
						if (npcAction.actions[i].speaker != 3)
						{
							_labelMngTalkStatic.transform.parent.GetComponent<Image>().enabled = false;
							_labelMngTalkStatic.text = string.Empty;
						}
					}
				}
			}
			// The background crop and blur are looked up by both background name and directing
			// key.
			NpcBgRectAndBlurPrototype bgRectAndBlurInfo = Def.npcDefinition.npcBgs[_bgName][npcAction.actions[i].directing];
			Transform bg = _bg.transform.Find("bg");
			if (bg != null)
			{
				bg.GetComponent<RawImage>().uvRect = bgRectAndBlurInfo.GetUvRect();
			}
			Transform blur = _bg.transform.Find("blur");
			if (blur != null)
			{
				// blur is read as a percentage of alpha; for example, 40 gives an alpha of 0.4,
				// and 0 or less hides the blur layer.
				if (bgRectAndBlurInfo.blur > 0)
				{
					RawImage blurImage = blur.GetComponent<RawImage>();
					blur.gameObject.SetActive(true);
					blurImage.uvRect = bgRectAndBlurInfo.GetUvRect();
					UIHelper.SetGraphicAlpha(blurImage, ((float)bgRectAndBlurInfo.blur) / 100f);
				}
				else
				{
					blur.gameObject.SetActive(false);
				}
			}
			TargetCamera cam = _avatarContext.avatarCamera.GetComponent<TargetCamera>();
			cam.transform.localPosition = new Vector3(directing.cam.x, directing.cam.y, directing.cam.z);
			cam.targetHeight = directing.cam.tH;
			cam.targetHOffset = directing.cam.tW;

			// 일단 fov로만 대사 적혀있는 카메라와 다른 카메라 간의 차이를 줄여서.... FOV를 줄이면 대사창에 너무 큰 거 떠 있을 셈 쳐야대서... 줄이는 게 별로 좋은 선택이 아닐 수 있음

			_avatarContext.avatarCamera.fieldOfView = directing.cam.fov;
			cam.target = null;
			// tgt == 1 aims the camera at chr1, and any other value aims it at chr2.
			cam.target = GetAvatar(directing.cam.tgt == 1 ? npcAction.actions[i].chr1 : npcAction.actions[i].chr2).transform;

			// SetMHIdleMotion에 있는 코드를 잘라다 붙여놨다
			cam.rotationSpeedInThreshold = 100f;
			yield return new WaitForSeconds(0.25f);
			cam.rotationSpeedInThreshold = 0.1f;

			// 보이스 audioClip 다운이 안 되어있으면 그냥 출력 안함
			int loadedVoiceChapter = Mathf.Max(GameData.Character.gender == Gender.w ? Def.generalDefinition.preloadVoiceChapter_w : Def.generalDefinition.preloadVoiceChapter_m, PlayerPrefs.GetInt("loadedVoiceChapter_" + GameData.Character.gender.ToString()));
			if (chapterIdx <= loadedVoiceChapter)
			{
				// Example: gender w, action index 4 gives "w_<stagePK>_intr_05", and only names
				// listed in soundList are requested.
				string voiceAssetName = string.Format("{0}_{1}_intr_{2:00}", GameData.Character.gender.ToString(), CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum), i + 1);
				if (Def.singleModeDefinition.soundList.Contains(voiceAssetName))
				{
					// Yields until the asset cache's LoadAsync callback marks the request done; a
					// null clip is silently skipped.
					WaitFrameYieldable waitFrameYieldable = new WaitFrameYieldable();
					MonoSingleton<CachedAsset>.instance.AddRequest(AssetWhere.AssetBundle, voiceAssetName);
					MonoSingleton<CachedAsset>.instance.LoadAsync(delegate() {
						waitFrameYieldable.SetDone();
					});
					yield return waitFrameYieldable;
					AudioClip voice = MonoSingleton<CachedAsset>.instance.GetAsset<AudioClip>(AssetWhere.AssetBundle, voiceAssetName);
					if (voice != null)
					{
						SoundManager.PlayOneShot(voice);
					}
				}
			}

			// Waits on the flag rather than on the typing state; OnClickNext decides whether a tap
			// finishes typing or advances the line.
			while (!nextBtnPressed)
			{
				yield return 0;
			}
			prevChrKeys.Clear();
			// Before the next action, stops the sequences of the visible non-"elly" characters and
			// remembers them, so the next action blends them instead of popping them in. The final
			// action stops nothing.
			if (i < npcAction.actions.Count - 1)
			{
				for (int j = 1; j <= 2; j++)
				{
					string chrName = npcAction.actions[i].GetField<string>("chr"+j.ToString());
					if (chrName != "elly")
					{
						NpcActionDirectingCharacterPrototype chrData = directing.GetField<NpcActionDirectingCharacterPrototype>("chr"+j.ToString());
						if (chrData.vis)
						{
							GetAvatar(chrName).EmotionAnimationController.StopSeq();
							prevChrKeys.Add(chrName);
						}
						
					}
				}
			}
			nextBtnPressed = false;
		}
		// After the last line, the next button and all balloons are hidden.
		_btnNext.gameObject.SetActive(false);
		_labelNpcTalkStatic.transform.parent.gameObject.SetActive(false);
		_labelChrTalkStatic.transform.parent.gameObject.SetActive(false);
		_labelMngTalkStatic.transform.parent.gameObject.SetActive(false);
	}

	/// <summary>
	/// "me" resolves to the player character's name; any other key is looked up per stage and per
	/// action index.
	/// </summary>
	string GetTalkBalloonName (string nameKey, int phase)
	{
		if (nameKey == "me")
		{
			return GameData.Character.name;
		}
		else
		{
			return ST.GetNpcName(nameKey, CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum), phase);
		}
	}

	private System.Collections.IEnumerator ApplyDirectingData(NpcActionDirectingCharacterPrototype data, NpcAniPrototype npcAni, LayeredAvatar avatar, string chrKey, bool appear)
	{
		// Male avatars use the my height, while others use y; the rotation is around the Y axis
		// only.
		avatar.transform.localPosition = new Vector3(data.x, avatar.gender == Gender.m ? data.my : data.y, data.z);
		avatar.transform.localEulerAngles = new Vector3(0f, data.aR, 0f);
		avatar.ResetJiggleBones();
		// The first sequence for a character is delayed by one frame; later sequences start
		// immediately.
		if (aniSeqMap[chrKey] == 0)
		{
			yield return 0;
		}
		int aniCnt = npcAni.GetAniCnt();
		List<string> anisNames = new List<string>();
		// Example: a first animation with 2 clips queues action0 and action1, and a later one with
		// 1 clip queues action2.
		for (int j = 0; j < aniCnt; j++)
		{
			anisNames.Add("action"+aniSeqMap[chrKey]);
			aniSeqMap[chrKey]++;
		}
		avatar.EmotionAnimationController.PlaySeq(anisNames, npcAni.type, appear ? 0f : 0.5f);
		yield return 0;
	}

	/// <summary>
	/// Completes the current typing and sets both flags, so the coroutine leaves its wait and jumps
	/// to the last action on its next pass.
	/// </summary>
	public void OnClickSkipStory()
	{
		if (currentTextTyping != null)
		{
			currentTextTyping.Skip();
			currentTextTyping = null;
		}
		nextBtnPressed = true;
		storySkip = true;
	}

	/// <summary>
	/// A tap while text is still typing only completes it and shows the next indicator; a tap after
	/// typing finishes advances the line.
	/// </summary>
	public void OnClickNext()
	{
		if (currentTextTyping != null && !currentTextTyping.IsEndTyping())
		{
			currentTextTyping.Skip();
			OnPlayTextAnimDone();
		}
		else
		{
			nextBtnPressed = true;
		}
	}

	/// <summary>
	/// Clears the current typing reference so the next OnClickNext advances instead of skipping
	/// again.
	/// </summary>
	public void OnPlayTextAnimDone()
	{
		if (currentNextText)
		{
			currentNextText.SetActive(true);
		}
		if (currentTextTyping != null)
		{
			currentTextTyping = null;
			currentNextText = null;
		}
	}
	
	public override void InitBackground ()
	{
		_bgName = stage.bg;
		base.InitBackground();
		
		if (_effectBgRoot != null)
		{
			// The effect layer is a 1080×1920 RawImage under the background that stays hidden
			// until an action names an effect.
			effectBg = new GameObject("effectBg");
			Util.SetParentPreservingLocalTransform(effectBg.transform, _bg.transform);
			RawImage ri = effectBg.AddComponent<RawImage>();
			ri.rectTransform.sizeDelta = new Vector2(1080f, 1920f);
			effectBg.SetActive(false);
		}
		
	}
}
