/*
 * Shows a paged ranking list with a preview of the selected player, which is a 3D avatar or a
 * downloaded picture depending on the tab. Tab, friend-type and page actions go through UpdateUI.
 * It fetches a page from RankingDataSource, fills the list and then selects a row. Selecting a row
 * runs UpdateAvatarArea, which starts a coroutine to build the avatar or download the picture. The
 * tab, mode, page, my-rank and row handlers share lockUI and return early while it is set. The
 * flag is cleared when the chain either finishes or finds nothing to show. Running coroutines are
 * kept so that a new request can stop them first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RankingPanel : PanelContext
{
	[SerializeField] GameObject			_avatarRenderRect;
	[SerializeField] SingleAvatarContext _singleAvatarContext;
	[SerializeField] ShopCamera			_shopCamera;

	[SerializeField] RawImage			_pictorialTexture;

	[SerializeField] GameObject			_areaPictorial;
	[SerializeField] UnityEngine.UI.Button[]	_tabs;

	[SerializeField] GameObject			_areaAllFriendType;

	[SerializeField] GameObject			_loadingObj;
	[SerializeField] GameObject			_avatarLoadingObj;

	[SerializeField] ListItemSource		_rankingItems;

	[SerializeField] UnityEngine.UI.Text _textAvatarInfo;
	[SerializeField] Button				_btnShowClothes;
	[SerializeField] Button				_btnShowFemaleCharacter;
	[SerializeField] Button				_btnShowMaleCharacter;

	[SerializeField] Text				_textRange;
	[SerializeField] Button				_btnPrev, _btnNext;

	[SerializeField] Text				_textMyRanking;

	[SerializeField] Text				_textNotExists;

	[SerializeField] RankingDeltaContext	_myRankDelta;


	private RankingDataSource	dataSource;
	private int	currentTab, currentMode;
	/// <summary>
	/// Starts at -1 so that the first row selection never matches the current index and is never
	/// skipped.
	/// </summary>
	private int currentIdx = -1;
	private int currentPage	= 1;
	private Gender currentGender = Gender.w;
	private RankingDataSource.RankDelta?	myRank;

	/// <summary>
	/// Blocks overlapping user actions while a page or avatar load is in progress. Whichever step
	/// ends the load sets it back to false.
	/// </summary>
	private bool		lockUI;
	/// <summary>
	/// Holds a pending next/prev page load, so that row clicks are ignored until that load starts.
	/// </summary>
	private Coroutine	pageLoadingCoroutine;

	private List<Coroutine> avatarAreaLoadingCoroutines = new List<Coroutine>();

	/// <summary>
	/// For each gender, element 0 is the camera distance and element 1 is the target height that
	/// LoadAvatar applies to _shopCamera.
	/// </summary>
	private Dictionary<Gender, float[]> shopCameraOption = new Dictionary<Gender, float[]>() {
		{ Gender.w, new float[]{ 34.16f, 0.95f } },
		{ Gender.m, new float[]{ 35.34f, 1.0f } }
	};

	protected override void Awake()
	{
		base.Awake();
		_singleAvatarContext.Init(partsResolutionType:0, isShadow: false);
		// Rows are bound from the list's data objects, and each row reports its clicks to
		// OnClickRankingItem with its index.
		_rankingItems.Binder = delegate (int index, ListItemContext go, object dataObject)
		{
			RankingListItemContext item	= go as RankingListItemContext;
			item.Idx	= index;
			item.Data	= (RankingListItemContext.DataPrototype)dataObject;
			item.onClick	= OnClickRankingItem;
		};

		dataSource	= new RankingDataSource();
	}

	protected override void OnAppearStart()
	{
		base.OnAppearStart();
		lockUI				= false;
		currentMode			= 0;
		_btnShowClothes.gameObject.SetActive(false);
		UpdateUIForAllFriendTypeTab(currentMode);
		// OnAppearStart sets lockUI to false just before this call, so opening the panel always
		// loads tab 0, page 1.
		OnClickTab(0);
	}

	protected override void OnDisappearFinish()
	{
		base.OnDisappearFinish();
		_singleAvatarContext.RemoveAvatarAll();
		DisposePictorialIfNeeded();
	}

	public override bool IsLogicalMasterPanel() { return true; }

	protected override void UpdateUIPeriodically()
	{
		UpdateUI((RankingDataSource.RankingFriendType)currentMode, (RankingDataSource.RankingType)currentTab, currentPage);

	}

	public override void InitBackground()
	{
		base.InitBackground();
	}

	public void OnClickTab(int tabNum)
	{
		if(lockUI){ return; }
		lockUI			= true;
		currentTab		= tabNum;
		currentPage		= 1;
		for (int i = 0; i < _tabs.Length; ++i)
		{
			// The selected tab is made non-interactive, and every other tab stays clickable.
			_tabs[i].interactable	= (tabNum != i);
		}
		StopCoroutineIfNeeded();

		UpdateUI((RankingDataSource.RankingFriendType)currentMode, (RankingDataSource.RankingType)tabNum, currentPage);
	}

	private void SetAllLoadingObj(bool active)
	{
		SetLoadingObj(active);
		SetAvatarLoadingObj(active);
	}

	private void SetLoadingObj(bool active)
	{
		_loadingObj.SetActive(active);
	}

	private void SetAvatarLoadingObj(bool active)
	{
		_avatarLoadingObj.SetActive(active);
	}

	/// <summary>
	/// Input stays blocked from here until the data or error callback runs. In the success path,
	/// lockUI is handed on to OnClickRankingItem, and the avatar load it starts clears the flag
	/// later. An empty result clears the flag directly.
	/// </summary>
	private void UpdateUI(RankingDataSource.RankingFriendType rankingFriendType, RankingDataSource.RankingType rankingType, int page, int defaultIdx = 0)
	{
		_btnShowClothes.gameObject.SetActive(false);
		_avatarRenderRect.SetActive(false);

		UI.BlockInput();

		currentTab	= (int)rankingType;
		currentPage	= page;
		// This first call uses the rank saved from the previous fetch. The callback calls it again
		// after myRank has been refreshed, so the Next button reflects the new rank.
		UpdatePageUI(page);

		SetAllLoadingObj(true);
		_rankingItems.Clear();

		dataSource.GetRankingData(rankingFriendType, rankingType, page, delegate (RankingDataSource.RankDelta? myRank, List<RankingDataSource.RankingDataPrototype> rankingData)
		{
			this.myRank	= myRank;
			_textMyRanking.text	= string.Format(ST.Get("formatMyRanking"), myRank != null && myRank.Value.rank != null ? myRank.Value.rank.Value.ToString() : "-");

			int delta	= 0;
			if (myRank != null)
			{
				delta	= myRank.Value.GetDelta();
			}
			_myRankDelta.SetDelta(delta);

			UpdatePageUI(page);

			if (rankingData.IsNullOrEmpty())
			{
				DisposeAvatarArea();
				_textAvatarInfo.text		= string.Empty;
				_textNotExists.text			= ST.Get("notExistsRankingData");
				_btnShowClothes.gameObject.SetActive(false);

				SetAllLoadingObj(false);
				lockUI	= false;
			}
			else
			{
				foreach (var data in rankingData)
				{
					_rankingItems.Add(data.basicInfo.GetWithRankingType(rankingType));
				}
				// force is required because lockUI is still held by this update, and without it
				// the selection would be ignored.
				OnClickRankingItem(defaultIdx, force: true);
			}

			// Only the list spinner is hidden here; the avatar spinner stays until the preview has
			// loaded.
			SetLoadingObj(false);

			UI.UnblockInput();
		},
		delegate (ErrorCode ec)
		{
			UI.UnblockInput();
			// A failed fetch shows a message and then closes the whole panel.
			UI.ShowMessageBoxST("NotExistsRankingData", null, false, null, (bool b) => {
				UI.Disappear<RankingPanel>();
			});
		});
	}

	private void UpdateUIForAllFriendTypeTab(int mode)
	{
		for (int i = 0; i < this._areaAllFriendType.transform.childCount; i++)
		{
			// Assumes that child i of _areaAllFriendType is the button for mode i and has a Button
			// component.
			UnityEngine.UI.Button btn	= _areaAllFriendType.transform.GetChild(i).GetComponent<UnityEngine.UI.Button>();
			btn.interactable			= (mode != i);
		}
	}

	public void OnClickAllFriendType(int mode)
	{
		if(lockUI){ return; }
		lockUI					= true;
		currentMode				= mode;
		currentPage				= 1;
		UpdateUIForAllFriendTypeTab(mode);
		StopCoroutineIfNeeded();

		UpdateUI((RankingDataSource.RankingFriendType)currentMode, (RankingDataSource.RankingType)currentTab, currentPage);
	}

	public void OnClickMyRank()
	{
		// Returns early when there is no rank or the rank is below 1, because the page formula
		// below needs a positive rank.
		if (myRank == null || myRank.Value.rank == null || myRank.Value.rank < 1)
		{
			return;
		}

		if (lockUI) { return; }

		lockUI	= true;

		int rank		= myRank.Value.rank.Value;
		// Converts a 1-based rank to a page and a row. For example, if ITEMS_PER_PAGE were 10,
		// rank 23 would give page (22/10)+1 = 3 and row 22%10 = 2.
		int targetPage	= (rank - 1) / RankingDataSource.ITEMS_PER_PAGE + 1;
		int targetIdx	= (rank - 1) % RankingDataSource.ITEMS_PER_PAGE;

		// Already showing that row, so the lock is released without reloading.
		if (currentPage == targetPage && currentIdx == targetIdx)
		{
			lockUI	= false;
			return;
		}

		StopCoroutineIfNeeded();
		UpdateUI((RankingDataSource.RankingFriendType)currentMode, (RankingDataSource.RankingType)currentTab, targetPage, targetIdx);
	}

	private void DisposePictorialIfNeeded()
	{
		if (_pictorialTexture.texture != null)
		{
			// Downloaded textures belong to this panel and must be destroyed before they are
			// replaced or dropped.
			Destroy(_pictorialTexture.texture);
			_pictorialTexture.texture	= null;
		}
	}

	public void OnClickRankingItem(int idx, bool force = false)
	{
		// force lets UpdateUI select its default row while it still holds the lock.
		if((lockUI || pageLoadingCoroutine != null) && !force){ return; }
		// Clicking the row that is already selected does nothing, unless force is set.
		if(currentIdx == idx && !force){ return; }

		lockUI		= true;
		currentIdx	= idx;

		StopAvatarLoadingCoroutineIfNeeded();

		for (int i = 0; i < _rankingItems.Count; ++i)
		{
			var data	= (RankingListItemContext.DataPrototype)_rankingItems[i];
			bool isSelect	= i == idx;
			// Only rows whose selection state changes are replaced, so the other rows are not
			// rebound.
			if (data.isSelect != isSelect)
			{
				_rankingItems[i]	= data.GetWithIsSelect(i == idx);
			}
		}
		UpdateAvatarArea((RankingDataSource.RankingFriendType)currentMode, (RankingDataSource.RankingType)currentTab, currentPage, idx);
	}

	private void DisposeAvatarArea()
	{
		_singleAvatarContext.RemoveAvatarAll();
		_areaPictorial.SetActive(false);
		DisposePictorialIfNeeded();
	}

	private void UpdateAvatarArea(RankingDataSource.RankingFriendType rankingFriendType, RankingDataSource.RankingType rankingType, int page, int idx)
	{
		StopAvatarLoadingCoroutineIfNeeded();

		DisposeAvatarArea();
		var prototype	= dataSource.GetRankingDataPrototype(rankingFriendType, rankingType, page, idx);
		// Text for the selected row is shown before the preview loads. The preview branch is
		// chosen by tab: the Pictorial tab loads an image, and every other tab builds an avatar.
		_textAvatarInfo.text	= string.Format(ST.Get("formatAvatarAreaInfo"), prototype.basicInfo.rankDelta.rank, prototype.basicInfo.lev, prototype.basicInfo.name);
		if (rankingType == RankingDataSource.RankingType.Pictorial)
		{
			UpdateAvatarAreaPictorial(rankingType, page, idx, prototype);
		}
		else
		{
			UpdateAvatarAreaDefault(rankingType, page, idx, prototype, prototype.defaultGender);
		}
	}

	private void UpdateAvatarAreaDefault(RankingDataSource.RankingType rankingType, int page, int idx, RankingDataSource.RankingDataPrototype proto, Gender gender)
	{
		_areaPictorial.SetActive(false);
		// If the player has no costumes for this gender, the preview is cleared and the lock
		// released. currentGender is still switched, so the gender toggle keeps working.
		if (!proto.costumes.ContainsKey(gender))
		{
			_textNotExists.text	= ST.Get("notExistsMaleCharacter");
			DisposeAvatarArea();
			SetAvatarLoadingObj(false);
			_btnShowClothes.gameObject.SetActive(false);
			currentGender = gender;
			lockUI	= false;
		}
		else
		{
			SetAvatarLoadingObj(true);
			_textNotExists.text		= string.Empty;

			CCharacterCostumeHolder ch = new CCharacterCostumeHolder();
			ch.gender = gender;
			for (int i = 0; i < proto.costumes[gender].Count; ++i)
			{
				ch.costumes.Add(proto.costumes[gender][i].GetCostumeInfo(false));
			}
			// This is the reverse of OnClickMyRank's formula: page 3, row 2 with 10 per page gives
			// rank 23. LoadAvatar uses the rank to choose an animation.
			int rank	= (page - 1) * RankingDataSource.ITEMS_PER_PAGE + (idx + 1);

			avatarAreaLoadingCoroutines.Add(StartCoroutine(LoadAvatar(rank, ch, gender)));
		}

		// The toggle button shows the gender that is not currently displayed.
		_btnShowFemaleCharacter.gameObject.SetActive(gender == Gender.m);
		_btnShowMaleCharacter.gameObject.SetActive(gender == Gender.w);
	}

	private void UpdateAvatarAreaPictorial(RankingDataSource.RankingType rankingType, int page, int idx, RankingDataSource.RankingDataPrototype proto)
	{
		_btnShowClothes.gameObject.SetActive(false);
		// With no picture URL, the message is shown and the lock released without starting a
		// download.
		if (proto.pictorialUrl.IsNullOrEmpty())
		{
			_textNotExists.text	= ST.Get("notExistsPictorial");
			SetAvatarLoadingObj(false);
			lockUI	= false;
		}
		else
		{
			SetAvatarLoadingObj(true);
			_textNotExists.text	= string.Empty;
			avatarAreaLoadingCoroutines.Add(StartCoroutine(LoadPictorial(proto.pictorialUrl)));
		}
	}

	private IEnumerator LoadPictorial(string url)
	{
		AsyncRequest<Texture2D> ar = Util.DownloadTexture(url, true);

		yield return ar;

		// When the download returns no texture, the previous texture stays in place, but the area
		// is still shown and the lock released.
		if (ar.asset != null)
		{
			DisposePictorialIfNeeded();
			_pictorialTexture.texture	= ar.asset as Texture2D;
		}
		_areaPictorial.SetActive(true);
		SetAvatarLoadingObj(false);
		lockUI	= false;
	}

	private IEnumerator LoadAvatar(int rank, CCharacterCostumeHolder costumeHolder, Gender gender)
	{
		SetAvatarLoadingObj(true);
		_singleAvatarContext.RemoveAvatarAll();
		yield return _singleAvatarContext.AddAvatar(AvatarDataHolder.Make(costumeHolder, "stand"));
		var avatar	= _singleAvatarContext.GetAvatar();
		avatar.Animator.applyRootMotion		= false;
		avatar.IKLookAt						= true;
		avatar.IKLookAtChangeLock			= true;
		string targetAniName				= null;
		// Ranks on the first page each get a fixed animation from rankerAni at index rank-1. Every
		// lower rank gets a random one from the ani list.
		if (rank <= RankingDataSource.ITEMS_PER_PAGE)
		{
			targetAniName	= Def.rankingDefinition.aniList[gender].rankerAni[rank - 1];
		}
		else
		{
			targetAniName	= Def.rankingDefinition.aniList[gender].ani.GetRandom();
		}
		var npcAni		= Def.npcDefinition_w.npcAnis[targetAniName];
		Dictionary<string, EmotionAnimationClipInfo> animInfoMap	= null;
		AnimationClipHolder idle;
		// Clips are registered under the "action" prefix, and the names built below follow that
		// prefix.
		npcAni.GetAnimSequence(out idle, ref animInfoMap, "action");
		var eac			= avatar.EmotionAnimationController;
		eac.Init(idle.animationClips[0], animInfoMap);

		// Waits one frame after the controller is initialised before the sequence is played.
		yield return 0;
		// A sequence of type rnd plays a single clip. Any other type plays every clip in
		// npcAni.ani in order.
		int aniCnt	= npcAni.type == NpcAniSeqType.rnd ? 1 : npcAni.ani.Count;
		List<string> aniNames	= new List<string>();
		for (int i = 0; i < aniCnt; i++)
		{
			aniNames.Add($"action{i}");
		}
		eac.PlaySeq(aniNames, npcAni.type, 0.5f);
		avatar.transform.localScale	= Vector3.one;
		_shopCamera.distanceOfTarget	= shopCameraOption[gender][0];
		_shopCamera.targetHeight		= shopCameraOption[gender][1];

		SetAvatarLoadingObj(false);
		_avatarRenderRect.SetActive(true);
		_btnShowClothes.gameObject.SetActive(true);
		currentGender	= gender;
		lockUI	= false;
	}

	private IEnumerator WaitAndStartUpdateUI(RankingDataSource.RankingFriendType rankingFriendType, RankingDataSource.RankingType rankingType, int page)
	{
		// The 0.8 second wait happens only when the page is not already cached. OnClickNext and
		// OnClickPrev stop any pending wait, so rapid taps fetch only the page tapped last.
		if (!dataSource.HasRankingData(rankingFriendType, rankingType, page))
		{
			yield return new WaitForSeconds(0.8f);
		}

		// If another action took the lock during the wait, this load is dropped.
		if (lockUI)
		{
			yield break;
		}
		lockUI	= true;

		UpdateUI(rankingFriendType, rankingType, page);
		pageLoadingCoroutine	= null;
	}

	private void StopCoroutineIfNeeded()
	{
		if (pageLoadingCoroutine != null)
		{
			StopCoroutine(pageLoadingCoroutine);
			pageLoadingCoroutine	= null;
		}
		StopAvatarLoadingCoroutineIfNeeded();
	}

	private void StopAvatarLoadingCoroutineIfNeeded()
	{
		// Every tracked preview coroutine is stopped and the list is emptied, so a stale load
		// cannot overwrite a newer selection.
		if(!avatarAreaLoadingCoroutines.IsNullOrEmpty())
		{
			foreach (var item in avatarAreaLoadingCoroutines)
			{
				StopCoroutine(item);
			}
			avatarAreaLoadingCoroutines.Clear();
		}
	}

	private void UpdatePageUI(int page)
	{
		// For example, page 2 with 10 per page shows ranks 11 to 20.
		int start	= (page - 1) * RankingDataSource.ITEMS_PER_PAGE + 1;
		int end		= page * RankingDataSource.ITEMS_PER_PAGE;
		_textRange.text	= string.Format(ST.Get("formatRankingPageRange"), start, end);

		int myRankValue	= -1;

		if (myRank != null && myRank.Value.rank != null)
		{
			myRankValue	= myRank.Value.rank.Value;
		}

		// Without a known rank, pages go up to basicDisplayRanking. With a rank, they go to that
		// rank plus rankingDisplayThreashold. The result is capped by the data source's end
		// ranking. Next is enabled only while this page ends below that limit.
		int thresholdMyRank		= myRankValue == -1 ? Def.rankingDefinition.basicDisplayRanking : myRankValue + Def.rankingDefinition.rankingDisplayThreashold;
		int thresholdEndRanking	= dataSource.GetEndRanking((RankingDataSource.RankingFriendType)currentMode);
		int endLimit			= Mathf.Min(thresholdMyRank, thresholdEndRanking);

		_btnPrev.interactable	= page > 1;
		_btnNext.interactable	= end < endLimit;
	}

	public void OnClickNext()
	{
		if(lockUI){ return; }
		StopCoroutineIfNeeded();
		// The page number and range text change at once, but the fetch waits in
		// WaitAndStartUpdateUI.
		currentPage++;
		UpdatePageUI(currentPage);
		SetAllLoadingObj(true);
		this.pageLoadingCoroutine	= StartCoroutine(WaitAndStartUpdateUI((RankingDataSource.RankingFriendType)currentMode, (RankingDataSource.RankingType)currentTab, currentPage));
	}

	public void OnClickPrev()
	{
		if(lockUI){ return; }
		StopCoroutineIfNeeded();
		currentPage--;
		UpdatePageUI(currentPage);
		SetAllLoadingObj(true);
		this.pageLoadingCoroutine	= StartCoroutine(WaitAndStartUpdateUI((RankingDataSource.RankingFriendType)currentMode, (RankingDataSource.RankingType)currentTab, currentPage));
	}

	public void OnClickShowClothes()
	{
		RankingDataSource.RankingDataPrototype proto	= dataSource.GetRankingDataPrototype((RankingDataSource.RankingFriendType)currentMode, (RankingDataSource.RankingType)currentTab, currentPage, currentIdx);
		// Uses the gender currently on screen. The button that calls this is shown only after an
		// avatar has loaded.
		List<SimpleCostumeInfo> costumeInfos			= proto.costumes[currentGender];
		UI.Appear<CostumeViewDialog>((p) => {
			p.Init(proto.basicInfo.name, costumeInfos);
		});
	}

	public void OnClickChangeGender()
	{
		// Toggles between w and m and rebuilds the preview for the selected row with that gender's
		// costumes.
		Gender gender	= currentGender == Gender.w ? Gender.m : Gender.w;
		RankingDataSource.RankingDataPrototype proto	= dataSource.GetRankingDataPrototype((RankingDataSource.RankingFriendType)currentMode, (RankingDataSource.RankingType)currentTab, currentPage, currentIdx);
		UpdateAvatarAreaDefault((RankingDataSource.RankingType)currentTab, currentPage, currentIdx, proto, gender);
	}
}
