/*
 * Shows a vertically snapping list of costume sets from one collection group, with an avatar
 * wearing each set beside its row. A background list and the avatar camera follow the scroll
 * position. Init builds the rows with reward-receivable sets first (or only a focused set),
 * centres the focus, and writes the title with a completion percentage. Lazy loading creates
 * avatars for the first two rows and for the focused row. Other rows load after a snap and a 1.5 s
 * wait, which a drag or an arrow click cancels. avatarTransformMap maps row index to loaded avatar
 * and is used both to skip rows already loaded and to rotate avatars.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CollectionViewPanel : PanelContext
{
	#region variable
	[SerializeField]
	private ListItemSource _items;

	[SerializeField]
	private AvatarContext _avatarContext;

	[SerializeField]
	private Text _labelGroupName;

	[SerializeField]
	private GameObject _loadingMaker;

	[SerializeField]
	private float _avatarMoveFactor = 0.001f;

	[SerializeField]
	private Vector2 offset = new Vector2(0, 1.52f);

	private Transform bgTransform;

	/// <summary>
	/// Row index to avatar transform. Row indices can differ from avatar context indices once rows
	/// past the first two are loaded.
	/// </summary>
	private Dictionary<int, Transform> avatarTransformMap = new Dictionary<int, Transform>();
	private bool isInitCamPos = false;
	private Vector3 initCameraPos;

	private string groupId;
	private string focusSetId;
	private bool onlyFocusSetId;

	/// <summary>
	/// Pending delayed avatar load; null when no load is waiting.
	/// </summary>
	private Coroutine loadAvatarCor = null;
	#endregion

	protected override void Awake()
	{
		base.Awake();

		// Each row gets its data, its index and the rotate callback, so a drag on a row turns the
		// matching avatar.
		_items.Binder = (index, gameObject, dataObject) =>
		{
			var ui = gameObject as CollectionListItemContext;
			ui.data = dataObject as CollectionListItemContext.DataPrototype;
			ui.idx = index;
			ui.onAvatarRotateHandler = RotateAvatar;
		};
		_avatarContext.Init(0, false);
		// Finishing a snap is what starts on-demand avatar loading for the centred row.
		_items.GetComponent<UIGridSnapEx>().onSnapEndHandler = OnSnapEnd;
	}

	public override bool IsLogicalSubPanel()
	{
		return true;
	}

	protected override void OnUncoverStart(bool fromOpaqueFullScreen)
	{
		base.OnUncoverStart(fromOpaqueFullScreen);

		if (fromOpaqueFullScreen == true)
		{
			var grid = _items.GetComponent<UIGridSnapEx>();
			int curIdx = grid.curIdx;
			// Rebuilds the list with the currently centred set as the focus. For example, if the
			// row for set "A" is centred, Init puts that row back in the centre. Init also clears
			// avatarTransformMap.
			Init(groupId, (_items[curIdx] as CollectionListItemContext.DataPrototype).setId, onlyFocusSetId);
		}
	}

	protected override void OnActiveInBack()
	{
		base.OnActiveInBack();
		
		{
			var grid = _items.GetComponent<UIGridSnapEx>();
			int curIdx = grid.curIdx;
			Init(groupId, (_items[curIdx] as CollectionListItemContext.DataPrototype).setId, onlyFocusSetId);
		}
	}

	#region for LazyLoading
	protected override IEnumerator InitLazyLoad(bool appearing)
	{
		// Avatars are only created on appearing: for rows 0 and 1, or fewer if the list is
		// shorter. They are added in row order, so context index i matches row i.
		if (appearing == true)
		{
			_avatarContext.RemoveAvatarAll();

			List<AvatarDataHolder> dataList = new List<AvatarDataHolder>();

			// 일단 상하단 미리 로드.
			for (int i = 0; i < 2 && i < _items.Count; ++i)
			{
				CollectionListItemContext.DataPrototype data = _items[i] as CollectionListItemContext.DataPrototype;

				// Builds a costume holder from the set definition's costume ids, with the set's
				// own gender.
				CollectionSetPrototype setDef = Def.collectionDefinition.setList[data.setId];
				CCharacterCostumeHolder mCostumeHolder = new CCharacterCostumeHolder();
				mCostumeHolder.gender = setDef.gender;
				for (int j = 0; j < setDef.costumeIds.Count; ++j)
				{
					CCostumeItem costumeItem = new CCostumeItem();
					costumeItem.itemId = setDef.costumeIds[j];
					mCostumeHolder.costumes.Add(costumeItem.GetCostumeInfo());
				}

				AvatarDataHolder dataHolder = AvatarDataHolder.Make(mCostumeHolder, "stand");
				dataList.Add(dataHolder);
			}

			yield return _avatarContext.AddAvatar(dataList, false);
		}
	}

	protected override IEnumerator OnLazyLoadDone()
	{
		yield return base.OnLazyLoadDone();

		for (int i = 0; i < 2 && i < _items.Count; ++i)
		{
			var avatar = _avatarContext.GetAvatar(i);
			// Records row i as loaded so OnSnapEnd does not load it again.
			avatarTransformMap[i] = avatar.transform;

			yield return InitAvatar(avatar, i);
		}

		// focusSetId 까지 로딩.
		if (StringExtentions.IsNullOrEmpty(focusSetId) == false)
		{
			// The last matching row wins. If the focus set is not found, focusIdx stays 0 and
			// nothing extra loads.
			int focusIdx = 0;

			for (int i = 0; i < _items.Count; ++i)
			{
				CollectionListItemContext.DataPrototype data = _items[i] as CollectionListItemContext.DataPrototype;

				if (focusSetId == data.setId)
				{
					focusIdx = i;
				}
			}

			// Rows 0 and 1 are already loaded above. A higher focus row goes through LoadAvatar,
			// including its 1.5 s wait.
			if (focusIdx > 1)
			{
				yield return LoadAvatar(focusIdx);
			}
		}

		// Places the camera and background for the current scroll position once the avatars exist.
		OnScrollValueChage();
	}

	public override void InitBackground()
	{
		base.InitBackground();

		// 리스트 내에서 선택된 setId로 배경 꾸미기
		ListItemSource bg = _bg.GetComponentInChildren<ListItemSource>();
		// The background list gets one entry per set row, in the same order, so moving it with the
		// set list keeps each background behind its row.
		bg.Binder = (index, gameObject, dataObject) =>
		{
			var ui = gameObject as CollectionViewBGListItemContext;
			ui.bgName = (string)dataObject;
		};
		bg.Clear();

		for (int i = 0; i < _items.Count; ++i)
		{
			CollectionListItemContext.DataPrototype data = _items[i] as CollectionListItemContext.DataPrototype;

			bg.Add(Def.collectionDefinition.setList[data.setId].bg);
		}

		bgTransform = bg.transform;
	}
	#endregion


	/// <summary>
	/// Must run before lazy loading, because InitLazyLoad and InitBackground read the rows it
	/// creates.
	/// </summary>
	public void Init(string groupId, string focusSetId = "", bool onlyFocusSetId = false)
	{		
		this.groupId = groupId;
		this.focusSetId = focusSetId;
		this.onlyFocusSetId = onlyFocusSetId;

		avatarTransformMap.Clear();
		_items.Clear();

		// focus, having -> not having
		List<string> setIdList = new List<string>();
		// The list holds only the focus set when both a focus id and onlyFocusSetId are given;
		// otherwise the whole group is listed.
		if (StringExtentions.IsNullOrEmpty(focusSetId) == false && onlyFocusSetId)
		{
			setIdList.Add(focusSetId);
		}
		else
		{
			// Two passes over setList keep the definition order within each part: receivable sets
			// first, then the rest, all filtered by group and by the current character's gender.
			foreach (var kv in Def.collectionDefinition.setList)
			{
				if (kv.Value.groupId == groupId && kv.Value.gender == GameData.Character.gender)
				{
					if (GameData.Character.IsCostumeSetRewardReceivable(kv.Key) == true)
					{
						setIdList.Add(kv.Key);
					}
				}
			}

			foreach (var kv in Def.collectionDefinition.setList)
			{
				if (kv.Value.groupId == groupId && kv.Value.gender == GameData.Character.gender)
				{
					if (GameData.Character.IsCostumeSetRewardReceivable(kv.Key) != true)
					{
						setIdList.Add(kv.Key);
					}
				}
			}
		}

		int idx_to_focus = 0;
		for (int i = 0; i < setIdList.Count; ++i)
		{
			// The two flags mark the first and last rows. With three sets, row 0 gets (true,
			// false), row 2 gets (false, true), and a single set gets (true, true).
			_items.Add(new CollectionListItemContext.DataPrototype(setIdList[i], i == 0, i == (setIdList.Count - 1), OnClickUpArrow, OnClickDownArrow));

			// find idx matching focus id.
			if (focusSetId == setIdList[i])
			{
				idx_to_focus = i;
			}
		}

		if (StringExtentions.IsNullOrEmpty(focusSetId) == false)
		{
			_items.GetComponent<UIGridSnapEx>().MoveCenterByIndex(idx_to_focus);
		}
		else
		{
			_items.GetComponent<UIGridSnapEx>().MoveCenterByIndex(0);
		}

		int completeCnt, totalCnt;
		GameData.GetCollectionGroupCompleteCnt(groupId, out completeCnt, out totalCnt);
		// The percentage is rounded from the group's completed and total counts. For example, 1 of
		// 3 gives 33.33, which is shown as 33%.
		_labelGroupName.text = string.Format("{0} ({1}%)", ST.GetCollectionST(Def.collectionDefinition.GetGroupPrototype(groupId, GameData.Character.gender).stKey), Mathf.RoundToInt(((float)completeCnt / totalCnt) * 100));

		_loadingMaker.SetActive(false);
	}

	// For Drag avatar with BG
	public void OnDragBegin()
	{
		// Dragging cancels a load that is still waiting, so scrolling past rows does not load
		// them.
		if (loadAvatarCor != null)
		{
			StopCoroutine(loadAvatarCor);
			loadAvatarCor = null;
		}

	}

	// call when scroll on arrow touched.
	private void OnSnapEnd()
	{
		var grid = _items.GetComponent<UIGridSnapEx>();
		int curIdx = grid.curIdx;

		// Loads only while the panel is on top, no load is waiting, no load is in progress (marker
		// shown), and the row has no avatar yet.
		if (state == PanelState.Top)
		{
			if (loadAvatarCor == null && _loadingMaker.activeInHierarchy == false && avatarTransformMap.ContainsKey(curIdx) == false)
			{
				loadAvatarCor = StartCoroutine(LoadAvatar(curIdx));
			}
		}
	}

	public void OnScrollValueChage()
	{
		if (isInitCamPos == false)
		{
			initCameraPos = _avatarContext.avatarCamera.transform.position;
			isInitCamPos = true;
		}

		// The camera y follows the list scroll. For example, anchoredPosition.y 500 with factor
		// 0.001 and offset.y 1.52 gives y = -0.5 + 1.52 = 1.02. The camera x and z stay at their
		// start values, plus offset.x for x.
		_avatarContext.avatarCamera.transform.position = new Vector3(initCameraPos.x + offset.x, -_items.GetComponent<RectTransform>().anchoredPosition.y * _avatarMoveFactor + offset.y, initCameraPos.z);

		// BG Move
		if (bgTransform != null)
		{
			// The background list copies the set list's local position, so both move together.
			bgTransform.localPosition = _items.transform.localPosition;
		}
	}

	private IEnumerator LoadAvatar(int index)
	{
		yield return new WaitForSeconds(1.5f);  // 위아래로 연속해서 scroll 이동을 할 경우는 나타나지 않도록

		// After the wait the load can no longer be cancelled. From here, the visible loading
		// marker is what blocks OnSnapEnd from starting another load.
		loadAvatarCor = null;

		_loadingMaker.SetActive(true);

		CollectionListItemContext.DataPrototype data = _items[index] as CollectionListItemContext.DataPrototype;

		CollectionSetPrototype setDef = Def.collectionDefinition.setList[data.setId];
		CCharacterCostumeHolder mCostumeHolder = new CCharacterCostumeHolder();
		mCostumeHolder.gender = setDef.gender;

		for (int i = 0; i < setDef.costumeIds.Count; ++i)
		{
			CCostumeItem costumeItem = new CCostumeItem();
			costumeItem.itemId = setDef.costumeIds[i];
			mCostumeHolder.costumes.Add(costumeItem.GetCostumeInfo());
		}

		AvatarDataHolder dataHolder = AvatarDataHolder.Make(mCostumeHolder, "stand");
		yield return _avatarContext.AddAvatar(dataHolder);

		// The new avatar is looked up at the context index equal to the number of loaded rows.
		// With rows 0 and 1 loaded, loading row 5 reads avatar 2, and the map then links row 5 to
		// it.
		var avatar = _avatarContext.GetAvatar(avatarTransformMap.Count);
		avatarTransformMap[index] = avatar.transform;

		// InitAvatar runs as its own coroutine, so the marker hides before the avatar's setup
		// finishes.
		StartCoroutine(InitAvatar(avatar, index));

		_loadingMaker.SetActive(false);
	}

	private IEnumerator InitAvatar(LayeredAvatar avatar, int index)
	{
		// The set id is looked up in the costume definition for scale and animation, separately
		// from the collection definition.
		CollectionListItemContext.DataPrototype data = _items[index] as CollectionListItemContext.DataPrototype;
		CostumeSetPrototype setInfo = Def.costumeDefinition.setList[data.setId];

		// setting animation
		Dictionary<string, EmotionAnimationClipInfo> animInfoMap = null;
		AnimationClipHolder clip_stand = null;
		NpcAniPrototype animInfo = Def.npcDefinition.npcAnis[setInfo.showAni];
		// Loads the set's animation sequence under the "action" name prefix; its stand clip
		// becomes the controller's base clip.
		animInfo.GetAnimSequence(out clip_stand, ref animInfoMap, "action", false);
		EmotionAnimationController eac = avatar.EmotionAnimationController;
		eac.Init(clip_stand.animationClips[0], animInfoMap);

		avatar.transform.localScale = Vector3.one * 0.9f * setInfo.scale;
		// Height is measured from the list's middle. With 4 rows, row 3, cellHeight 1000 and
		// factor 0.001, y = (2 - 3) * 1000 * 0.001 = -1. z is taken from the panel's transform.
		avatar.transform.position = new Vector3(avatar.transform.position.x, (_items.Count / 2f - index) * _items.GetComponent<UIGridEx>().cellHeight * _avatarMoveFactor, transform.position.z);

		yield return null;

		// BLEND plays a single "action0"; other types get one name per entry. For example, 3
		// entries give action0, action1 and action2.
		int aniCnt = (animInfo.type == Jam_game.EmotionPlayType.BLEND) ? 1 : animInfo.ani.Count;
		List<string> aniNames = new List<string>();
		for (int j = 0; j < aniCnt; ++j)
		{
			aniNames.Add(string.Format("action{0}", j));
		}

		avatar.EmotionAnimationController.PlaySeq(aniNames, animInfo.type, 0.5f);

		// Scale and position are applied again one frame later, after playback has started.
		avatar.transform.localScale = Vector3.one * 0.9f * setInfo.scale;
		avatar.transform.position = new Vector3(avatar.transform.position.x, (_items.Count / 2f - index) * _items.GetComponent<UIGridEx>().cellHeight * _avatarMoveFactor, transform.position.z);
		// With root motion off, the animations do not move the avatar away from its placed
		// position.
		avatar.Animator.applyRootMotion = false;

		avatar.IKLookAt = true;
		avatar.IKLookAtChangeLock = true;
	}

	#region button
	private void OnClickUpArrow()
	{
		// Changing rows by arrow cancels a waiting load, like a drag. Rows at either end ignore a
		// move past them.
		if (loadAvatarCor != null)
		{
			StopCoroutine(loadAvatarCor);
			loadAvatarCor = null;
		}

		var grid = _items.GetComponent<UIGridSnapEx>();
		int curIdx = grid.curIdx;
		if (curIdx <= 0)
		{
			return;
		}

		grid.MoveCenterByIndex(curIdx - 1);
	}

	private void OnClickDownArrow()
	{
		if (loadAvatarCor != null)
		{
			StopCoroutine(loadAvatarCor);
			loadAvatarCor = null;
		}

		var grid = _items.GetComponent<UIGridSnapEx>();
		int curIdx = grid.curIdx;
		if (curIdx >= _items.Count - 1)
		{
			return;
		}
		grid.MoveCenterByIndex(curIdx + 1);
	}

	private void RotateAvatar(int idx, float delta)
	{
		Transform avatarTransform;
		if (avatarTransformMap.TryGetValue(idx, out avatarTransform) == true)
		{
			// Turns around the y axis by -delta * 10000 degrees; a delta of 0.001 turns the avatar
			// by -10°. Rows without a loaded avatar are ignored.
			avatarTransform.Rotate(new Vector3(0, -delta * 10000, 0));
		}
	}
	#endregion
}
