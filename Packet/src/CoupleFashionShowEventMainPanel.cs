using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CoupleFashionShowEventMainPanel : PanelContext
{
	[SerializeField] AvatarContext _avatarContext;
	[SerializeField] Text _labelTitle = null;
	[SerializeField] Text _labelEventTokenCnt = null;					// 이벤트 포인트 수
	[SerializeField] RawImage _ptIcon;									// 포인트 아이콘
	[SerializeField] Text _npcName = null;
	[SerializeField] Text _ticketCntText = null;						// 가진(사용가능한) 티켓 수
	[SerializeField] Transform _camRoot = null;							// 카메라 이펙트가 들어가게 될 카메라의 최상단 Transform
	[SerializeField] UnityEngine.UI.Button _startBtn;					// NPC와 대결 버튼. 잠겨 있을 때 못누르게 하려구요.

	private CEventInfo.EventCoupleTypeInfo eventInfo = null;			// Couple 이벤트 정보
	private CEventDefinition.EventInfoPrototype eventDef = null;		// Event 정의
	private CEventDefinition.CoupleEventPrototype rewardInfo = null;	// Coulple 이벤트 정보
	private NPCCostumeInfo loadedNpcInfo = null;						// 로드한 Npc 정보

	/// <summary>
	/// -1 means no NPC is loaded, and InitLazyLoad then picks one at random. OnClickStart sets it
	/// back to -1.
	/// </summary>
	public int loadedNpcIdx = -1;

	protected override void Awake()
	{
		base.Awake();

		_avatarContext.Init(0);
	}

	// 이 패널이 로직 마스터 패널인지 리턴
	public override bool IsLogicalMasterPanel()
	{
		return true;
	}

	// 올라오기 시작할 때 호출
	protected override void OnAppearStart()
	{
		base.OnAppearStart();

		// Init fills eventInfo and rewardInfo, which the uncover and load steps read.
		Init( Def.eventDefinition.GetAppliedQuizEventId(QuizEventType.couple) );
	}
	
	// 자신(혹은 overlay 되어서 보이지 않고 있던)이 위로 올라오면서 Uncover 될 때.
	// 이 패널 위로 다른 패널이 쌓이기 시작하면 PanelContext.isOpaque 이 true 일 때만 쌓이고
	// 그렇지 않으면 overlay 되서 보이지 않게만 됨.
	// 이건 fromOpaqueFullScreen 값에 따른 것
	protected override void OnUncoverStart(bool fromOpaqueFullScreen)
	{
		base.OnUncoverStart(fromOpaqueFullScreen);

		// 이벤트 포인트 표시(이건 패널 reveal 시점에 처리해야 함. CacheCoupleFashionshowEventState()에서 업데이트 된 거 바로 가져오도록)
		_labelEventTokenCnt.text = eventInfo.cnt.ToString() + ST.Get("unit_ea");
		
		// 입장권(티켓)
		_ticketCntText.text = String.Format(ST.Get("CoupleFashionShowEvent_RemainCntFormat"), eventInfo.GetTicket(), rewardInfo.dayGetTicket);
	}

	// 최초 로드와 동시에 on/off 호출 가능할 것들은 여기서 적당히 처리
	protected override IEnumerator InitLazyLoad(bool appearing)
	{
		_avatarContext.RemoveAvatarAll();
		
		// 유저 아바타 추가
		AsyncRequest<bool> meAr = _avatarContext.AddAvatar(AvatarManager.GetGameAvatarButSameCostumeMainAvatar());

		// 의상 데이터 로드
		int npcIdx = -1;
		// Appearing always picks a new NPC of the opposite gender to the player's character. An
		// uncover keeps the loaded one.
		if( appearing || loadedNpcIdx == -1 )
		{
			// 처음 나갈 때는 npc를 랜덤으로 고른다
			npcIdx = GetRandomNpcIdxByGender( GameData.Character.gender == Gender.w ? Gender.m : Gender.w );
		}
		else
		{
			// 언커버 시에는 현재 로드해놓은 npc인덱스로
			npcIdx = loadedNpcIdx;
		}
		// LoadNpcAvatar sets loadedNpcIdx itself, and InitNpcAvatar reads it.
		AsyncRequest<bool> npcAr = LoadNpcAvatar(npcIdx);

		// 모두 끝날 때까지 대기
		while (!meAr.isDone || !npcAr.isDone) yield return 0;

		// 애니메이션 초기화
		InitNpcAvatar();

		yield return 0;
	}

	protected override IEnumerator OnLazyLoadDone()
	{
		yield return base.OnLazyLoadDone();

		LayeredAvatar avatarMe = _avatarContext.GetAvatar(0);
		
		EmotionAnimationController emc = avatarMe.EmotionAnimationController;
		// 아이들 원복
		AnimationClip idle = emc.getIdle();
	
		// 애니메이션 가져오기
		string animName = avatarMe.gender == Gender.w ? "w_lobby" : "m_lobby";
		AnimationClipHolder mainIdle = null;
		Dictionary<string, EmotionAnimationClipInfo> animInfoMap = null;
		NpcAniPrototype lobbyNpcAni = Def.npcDefinition.npcAnis[animName];
		lobbyNpcAni.GetAnimSequence(out mainIdle, ref animInfoMap, "action");
		// The idle is read before Init so the current idle clip is kept.
		emc.Init(idle, animInfoMap);

		// 애니메이션 리스트 만들기
		int aniCnt = lobbyNpcAni.GetAniCnt();
		List<string> aniNames = new List<string>();
		for(int i = 0; i < aniCnt; ++i)
		{
			// Names run action0 to action(n-1), using the same "action" prefix passed to
			// GetAnimSequence. A count of 3 gives action0, action1 and action2.
			aniNames.Add(String.Format("action{0}", i));
		}

		// 애니메이션 재생
		avatarMe.EmotionAnimationController.PlaySeq(aniNames, lobbyNpcAni.type, 0.5f);
		avatarMe.Animator.applyRootMotion = false;

		// The player stands at x 0.2 and the NPC at -0.2.
		avatarMe.transform.localPosition = new Vector3(0.2f, 0, 0);

		avatarMe.ResetJiggleBones();
		
		// Npc 초기화
		InitNpcAvatar();		
		
		// Npc 자리가 살짝 옮겨지는 연출을 위해 기다림
		yield return new WaitForSeconds(0.5f);
		
		yield return 0;
	}

	private AsyncRequest<bool> LoadNpcAvatar(int idx)
	{
		loadedNpcIdx = idx;
		// The NPC costume JSON is loaded and parsed at once, before any avatar work.
		TextAsset ta = ABManager.LoadAsset(rewardInfo.npcs[idx].costumeFile, typeof(TextAsset)) as TextAsset;
		loadedNpcInfo = JsonMapper.Deserialize<NPCCostumeInfo>(ta.text);

		// 컨텐츠 이름 설정
		_npcName.text = ST.GetNpcName(rewardInfo.npcs[idx].id);

		// 입장권(티켓), 이미 도전한 NPC인 경우 도전 버튼 비활성화
		_ticketCntText.text = String.Format(ST.Get("CoupleFashionShowEvent_RemainCntFormat"), eventInfo.GetTicket(), rewardInfo.dayGetTicket);
		// The start button is disabled for an NPC this event has already used.
		_startBtn.interactable = !eventInfo.IsAlreadyUsedNpc(rewardInfo.npcs[idx].id);

		// Npc 아바타 추가
		if (_avatarContext.GetAvatar(1) == null || _avatarContext.GetAvatar(1).gender != loadedNpcInfo.gender)
		{
			if (_avatarContext.GetAvatar(1) != null)
			{
				_avatarContext.RemoveAvatar(1);
			}
			return _avatarContext.AddAvatar(AvatarDataHolder.Make(loadedNpcInfo));
		}
		else
		{
			LayeredAvatar avatarNpc = _avatarContext.GetAvatar(1);
			if(!string.IsNullOrEmpty(loadedNpcInfo.skinTone))
			{
				avatarNpc.SetSkinTone(loadedNpcInfo.skinTone);
			}
			avatarNpc.CI.RemoveAllPart();
			for(int i = 0; i < loadedNpcInfo.parts.Count; ++i)
			{
				avatarNpc.SetPart(loadedNpcInfo.parts[i].partType, loadedNpcInfo.parts[i].partName, loadedNpcInfo.parts[i].assetName);
				for(int ii = 0; ii < loadedNpcInfo.parts[i].p.Count; ++ii)
				{
					string nPalette = loadedNpcInfo.parts[i].p[ii];
					if(!string.IsNullOrEmpty(nPalette))
					{
						// Palette names the manager doesn't know are set to null in loadedNpcInfo
						// itself before the list goes to SetPalette.
						var nLiaPalette = Singleton<LiaPaletteManager>.instance.Get(nPalette);
						if(nLiaPalette == null)
						{
							loadedNpcInfo.parts[i].p[ii] = null;
						}
					}
				}

				avatarNpc.SetPalette(loadedNpcInfo.parts[i].partType, loadedNpcInfo.parts[i].partName, loadedNpcInfo.parts[i].p);
			}
			return avatarNpc.Apply();
		}
	}

	private void InitNpcAvatar()
	{
		LayeredAvatar avatarNpc = _avatarContext.GetAvatar(1);

		avatarNpc.transform.localPosition = new Vector3(-0.2f, 0, 0);

		avatarNpc.ResetJiggleBones();

		EmotionAnimationController emc = avatarNpc.EmotionAnimationController;
		// 아이들 원복
		AnimationClip idle = emc.getIdle();
	
		// 애니메이션 가져오기
		string animName = rewardInfo.npcs[loadedNpcIdx].anim_main;
		AnimationClipHolder mainIdle = null;
		Dictionary<string, EmotionAnimationClipInfo> animInfoMap = null;
		NpcAniPrototype lobbyNpcAni = Def.npcDefinition.npcAnis[animName];
		lobbyNpcAni.GetAnimSequence(out mainIdle, ref animInfoMap, "action");
		emc.Init(idle, animInfoMap);

		// 애니메이션 리스트 만들기
		int aniCnt = lobbyNpcAni.GetAniCnt();
		List<string> aniNames = new List<string>();
		for(int i = 0; i < aniCnt; ++i)
		{
			aniNames.Add(String.Format("action{0}", i));
		}
		
		// 애니메이션 재생
		avatarNpc.EmotionAnimationController.PlaySeq(aniNames, lobbyNpcAni.type, 0.5f);
		avatarNpc.Animator.applyRootMotion = false;
	}

	private int GetRandomNpcIdxByGender(Gender gender)
	{
		var lst = new List<int>();
		// Collects only the indices of NPCs of the given gender.
		for (int i = 0; i < rewardInfo.npcs.Count; i++)
		{
			if (rewardInfo.npcs[i].gender == gender)
			{
				lst.Add(i);
			}
		}

		return lst.GetRandom();
	}

	// 정보 설정
	public void Init(string eventId)
	{
		// All three lookups use the same eventId key.
		eventDef = Def.eventDefinition.events[eventId];
		eventInfo = GameData.EventInfo.GetCurrentCoupleEventInfo( eventId );
		rewardInfo = Def.eventDefinition.couple[eventId];

		// 타이틀 정보 설정 - 이벤트 이름 가져오기.
		_labelTitle.text = ST.GetEventST(eventId);

		// 이벤트 포인트
		_labelEventTokenCnt.text = eventInfo.cnt.ToString() + ST.Get("unit_ea");
		_ptIcon.texture = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, rewardInfo.ptIcon);

		// 남은 티켓 개수 표시
		_ticketCntText.text = eventInfo.GetTicket().ToString();
	}

	public override void InitBackground()
	{
		_bgName = rewardInfo.backImg;

		base.InitBackground();

		// 지금 리사이클뷰 기초 사이즈가 1920x1080인데 1920x1920이 필요해서, 여기서 조정.
		_bg.transform.Find("bg").GetComponent<RectTransform>().sizeDelta = new Vector2(1920, 1920);
	}

	// NPC 변경 버튼
	public void OnClickChangeNpc()
	{
		UI.Appear<PartnerChangeDialog>(p => {
			p.Init(rewardInfo, eventInfo, (unusedNpcIdx) => { 
				// Loads the chosen NPC, then restarts its animations once the load is done.
				Util.RunIfAsyncRequestDone<bool>( this, LoadNpcAvatar(unusedNpcIdx), (b) => { InitNpcAvatar(); });
			});
		});
	}

	public void OnClickMyBag()
	{
		LayeredAvatar avatar = AvatarManager.CurrentAppliedAvatar;
		
		UI.Appear<CoupleFashionShowEventMyBagPanel>(p =>
			{
				// Which bag contents are shown depends on the player's gender.
				p.Init( GameData.Character.gender == Gender.w 
					? rewardInfo.npcs[loadedNpcIdx].tc_w : rewardInfo.npcs[loadedNpcIdx].tc_m);
			}
			, p =>
			{
				// On close, the avatar captured before opening is retained.
				AvatarManager.RetainAvatar(avatar);
			}
			);
	}

	public void OnClickTicketPurchase()
	{
		UI.Appear<QuizEventTicketPurchaseDialog>(p =>
		{
			p.Init( eventInfo.eventId, rewardInfo, false, this);
		}
		,p=>
		{
			// 팝업 닫힐 때 남은 티켓 갱신
			_ticketCntText.text = eventInfo.GetTicket().ToString();
		}
		);
	}

	// 시작
	public void OnClickStart()
	{
		// 지원 횟수 서버에 수정 요청
		new Packet.CoupleEventEnter(eventInfo.eventId, rewardInfo.npcs[loadedNpcIdx].id).Send((Packet.CoupleEventEnter.ReceiveData d) =>
		{
			// Avatar 0 is the player, whose current costumes go to the play panel.
			List<CostumeInfo> curCostumes = this._avatarContext.GetAvatar(0).GetCostumeList();

			// 플레이 패널로 전환
			UI.Appear<CoupleFashionshowEventPlayPanel>(p =>
			{
				// loadedNpcIdx is read here before being reset, so the next InitLazyLoad picks a
				// new NPC.
				p.Init(curCostumes.Clone(), loadedNpcInfo, rewardInfo, rewardInfo.npcs[loadedNpcIdx]);

				// 로드 되있는 npc를 리셋시킴
				loadedNpcIdx = -1;

			}, null, null);
		});
	}

	public void OnClickPurchaseCostume()
	{
		// 상점으로 이동
		UI.Appear<EventShopPanel>(p =>
		{
			p.Init(rewardInfo.rewards, eventInfo, rewardInfo.ptIcon);
		});
	}
}
