/*
 * Previews costumes on a single avatar for shop-style dress-room panels. It binds the category and
 * item lists, tries costumes on and off locally, zooms a shop camera per category, and can hide
 * the UI to show the avatar full screen. Awake wires the cameras and list binders, and the lazy
 * load (on appear or on uncover) waits for SetAvatar before it refreshes the lists; OnLazyLoadDone
 * then places the stage and background. Setting selectedCategory re-zooms the camera, drops tag
 * searches, refreshes the item list and replays the category idle animation. DressItem and
 * UndressItem change the avatar and the two selection collections, which RefreshUI and
 * RecoverDressState replay after the panel is covered and uncovered. Subclasses supply the lists,
 * the click handlers and the inventory reaction; DressSave sends the worn costumes to the server
 * only for the main avatar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class DressRoomPanelBase : PanelContext, IAvatarVisibleControllable {
	[SerializeField]
	public SingleAvatarContext _singleAvatarContext;
	[SerializeField]
	protected ListItemSource items_category;
	[SerializeField]
	public ListItemSource items;
	[SerializeField]
	protected ShopBackground _shopBgScript;
	[SerializeField]
	protected ShopCamera _shopCamScript;
	[SerializeField]
	public UIShopPreviewAvatarRect _shopPreviewAvatarRectScript;
	[SerializeField]
	protected UIAvatarCameraRectHolder _avatarCameraRectHolder;
	[SerializeField]
	protected GameObject _showUIBtn;
	[SerializeField]
	protected GameObject _buttonSearch;
	[SerializeField]
	protected GameObject _buttonSearchReset;

	/// <summary>
	/// Both grids are fetched in Awake from the list objects; itemsCategoryGrid stays null when
	/// items_category is not assigned.
	/// </summary>
	protected UIGridEx itemsCategoryGrid;
	protected UIGridEx itemsGrid;

	/// <summary>
	/// Null means no filter. RefreshItemList shows the search button or the reset button depending
	/// on it, and the selectedCategory setter clears it when it is a tag search.
	/// </summary>
	protected CostumeSearchOption searchOption;

	protected AvatarDataHolder _curAvatarDataHolder;

	// 가장 기본(디폴트) 의상을 시착(do not save to server)이나 탈착 처리 할 때 필요함.
	protected List<CostumeInfo> _curAvatarCostumeInfos;

	protected bool isNeedResetAnim;

	protected TargetCamera targetCamera;

	public abstract List<CategoryListItemAdapter> categoryList { get; }

	public abstract List<StockListItemAdapter> stockList { get; }

	/// <summary>
	/// Backing field for selectedCategory; Init sets it to null, and it stays null until a category
	/// is chosen.
	/// </summary>
	protected string _selectedCategory;

	/// <summary>
	/// True from OnClickHideUI until OnClickShowUI.
	/// </summary>
	protected bool isHideUI;

	/// <summary>
	/// Horizontal camera offset saved by OnClickHideUI so that OnClickShowUI can roll back to it.
	/// </summary>
	protected float prevOffsetH;

	/// <summary>
	/// Holds one entry per active child hidden by OnClickHideUI, including nulls for children
	/// without a CanvasGroup; OnClickShowUI skips the nulls. It is only assigned in OnClickHideUI,
	/// so OnClickShowUI has to come after it.
	/// </summary>
	List<CanvasGroup> hidedUIs;
	GameObject hidedSubPanel;

	/// <summary>
	/// Stock ids tried on in this session, with no duplicates. GetPanelSpecificInfo reports it, and
	/// UndressItem reads it to decide how tops and bottoms are restored.
	/// </summary>
	protected List<string> selectedDressList = new List<string>();
	/// <summary>
	/// Maps a costume type to the last stock id tried on for it. A second try-on of the same type
	/// replaces the first, and RefreshUI replays these entries.
	/// </summary>
	protected Dictionary<string, string> selectedDressByPart = new Dictionary<string, string>();

	/// <summary>
	/// The background normally sits at x = -150 and slides to 0 while the UI is hidden.
	/// </summary>
	public static readonly float fullscreenBgOffset = 150;

	protected LayeredAvatar Avatar {
		get;
		set;
	}

	/// <summary>
	/// Awake already reads this component; this fetches it again from whatever avatarCamera is set
	/// at Start.
	/// </summary>
	void Start() {
		targetCamera = _singleAvatarContext.avatarCamera.GetComponent<TargetCamera>();
	}

	public virtual string selectedCategory {
		get {
			return _selectedCategory;
		}
		// A null or empty value is only stored: no zoom, list refresh or animation runs. This
		// keeps Init from doing category work before an avatar exists.
		set {
			_selectedCategory = value;
			if (!value.IsNullOrEmpty()) {
				if (_shopCamScript != null) {
					// Tattoo has no zoom of its own and uses the "lbub" view.
					if (selectedCategory == "tattoo") {
						_shopCamScript.ChangeZoomCamera("lbub", true);
					}
					else {
						_shopCamScript.ChangeZoomCamera(selectedCategory, true);
					}
				}
				if (searchOption != null && searchOption.searchType == CostumeSearchOption.SearchType.tag) {
					searchOption = null;
				}
				// resetPos is true only in MyBagPanel for categories other than hope, recommend
				// and prev. For example, "hr" in MyBagPanel gives true, "hope" gives false, and
				// every other subclass always passes false.
				RefreshItemList(this is MyBagPanel && selectedCategory != "hope" && selectedCategory != "recommend" && selectedCategory != "prev");
				UpdateForTattooPart();
				// Looks the category up in the costume definitions, so the value must be a key
				// there.
				DoCategoryChangeAnim();
			}
		}
	}

	/// <summary>
	/// Produces text such as dressRoom=[...],selected=[...]. The comma after the costume list is
	/// always written, and the selected part appears only when something has been tried on.
	/// </summary>
	public override string GetPanelSpecificInfo() {
		var sb = new System.Text.StringBuilder();
		sb.Append("dressRoom=").Append(JsonMapper.Serialize(Avatar.GetSimpleCostumeList())).Append(",");
		if (selectedDressList.IsNullOrEmpty() == false)
			sb.Append("selected=").Append(JsonMapper.Serialize(selectedDressList));
		return sb.ToString();
	}

	/// <summary>
	/// Paired with OnDisable, so inventory changes reach the panel only while it is enabled.
	/// </summary>
	void OnEnable() {
		GameData.Items.OnItemInvectoryChanged += OnChangeItemInventory;
	}

	void OnDisable() {
		GameData.Items.OnItemInvectoryChanged -= OnChangeItemInventory;
	}

	protected abstract void OnChangeItemInventory();

	protected abstract void RefreshCategory();

	protected override void OnAppearStart() {
		base.OnAppearStart();
		SoundManager.ChageLobbyBgm(true);
	}

	/// <summary>
	/// Raises the camera rotation threshold to 100 for one second, then sets it back to 1.
	/// OnLazyLoadDone starts this.
	/// </summary>
	IEnumerator _AvatarCameraInitPos() {
		targetCamera.rotationSpeedInThreshold = 100;
		yield return new WaitForSeconds(1f);
		targetCamera.rotationSpeedInThreshold = 1;
	}

	protected override void OnCovered(bool keepActivity) {
		base.OnCovered(keepActivity);
		// When the cover keeps the panel active, the avatar and the lobby music are left as they
		// are.
		if (!keepActivity) {
			SetAvatarVisible(false);
			SoundManager.ChageLobbyBgm(false);
		}
	}

	protected override void OnUncoverStart(bool fromOpaqueFullScreen) {
		base.OnUncoverStart(fromOpaqueFullScreen);
		// After a cover that was not opaque full screen, the current category is clicked again
		// with force, which rebuilds the list and the stock selection.
		if (fromOpaqueFullScreen == false)
			RefreshUI(selectedCategory, null, true);
	}

	protected override void OnUncoverWithModal(PanelContext parentModalContext) {
		base.OnUncoverWithModal(parentModalContext);
		// SetAvatar runs asynchronously; RefreshUI runs right away and does not wait for it.
		SetAvatar(Avatar);
		RefreshUI(selectedCategory, null, true);
	}

	protected override void OnDisappearFinish() {
		base.OnDisappearFinish();
		// Removes the avatars and empties both lists, so the next appearance rebuilds everything.
		_singleAvatarContext.RemoveAvatarAll();
		items.Clear();
		items_category.Clear();
		SoundManager.ChageLobbyBgm(false);
	}

	public abstract void SetAvatarVisible(bool isVisible);

	/// <summary>
	/// Resets the session selections and the search. Call it before the panel appears, because the
	/// lazy load passes Avatar to SetAvatar.
	/// </summary>
	public virtual void Init(LayeredAvatar avatar) {
		selectedDressList.Clear();
		selectedDressByPart.Clear();
		selectedCategory = null;
		Avatar = avatar;
		searchOption = null;
	}

	/// <summary>
	/// In this class only the search buttons change: search is shown when no option is set, and
	/// reset is shown with the option's UI text otherwise.
	/// </summary>
	protected virtual void RefreshItemList(bool resetPos = true) {
		_buttonSearch.SetActive(searchOption == null);
		_buttonSearchReset.SetActive(searchOption != null);
		if (searchOption != null) {
			_buttonSearchReset.GetComponentInChildren<SlidingText>().text = searchOption.GetUIString();
		}
	}

	/// <summary>
	/// Order matters here. avatarCamera must be set, from _shopBgScript when one is present, before
	/// it is read for the rect holder and targetCamera below.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		if (_shopBgScript != null) {
			_shopBgScript.SetCameraByGender(GameData.Character.gender);
			_singleAvatarContext.avatarCamera = _shopBgScript.GetCurCamera();
			_singleAvatarContext.Init();
			if (_shopPreviewAvatarRectScript) {
				_shopPreviewAvatarRectScript.shopBgScript = _shopBgScript;
			}
		}
		if (_shopCamScript != null) {
			_singleAvatarContext.Init();
			if (_shopPreviewAvatarRectScript) {
				_shopPreviewAvatarRectScript.shopCamScript = _shopCamScript;
			}
		}
		if (_avatarCameraRectHolder != null) {
			_avatarCameraRectHolder.target = _singleAvatarContext.avatarCamera;
		}
		targetCamera = _singleAvatarContext.avatarCamera.GetComponent<TargetCamera>();
		if (items_category != null)
			items_category.Binder = delegate(int index, ListItemContext gameObject, object dataObject) {
				var context = gameObject as CategoryListItemContext;
				context.data = (CategoryListItemContext.DataPrototype)dataObject;
				context.index = index;
				context.OnClickHandler = OnClickCategory;
			};
		// Each stock row gets its adapter and index, plus the handlers for click, undress and
		// set-wear, which subclasses implement.
		items.Binder = delegate(int index, ListItemContext gameObject, object dataObject) {
			var context = gameObject as DressRoomStockListItemContext;
			context.data = dataObject as StockListItemUIAdapter;
			context.index = index;
			context.OnClickHandler = OnClickStockItem;
			context.OnClickUndress = OnClickUndress;
			context.OnClickAllSetWear = OnClickAllSetWear;
		};
		// The show-UI button stays hidden until OnClickHideUI reveals it.
		_showUIBtn.SetActive(false);
		if (items_category != null)
			itemsCategoryGrid = items_category.GetComponent<UIGridEx>();
		itemsGrid = items.GetComponent<UIGridEx>();
	}

	protected override IEnumerator InitLazyLoad(bool appearing) {
		if (appearing) {
			yield return InitLazyLoadOnAppear();
		}
		else {
			yield return InitLazyLoadOnUncover();
		}
	}

	/// <summary>
	/// Categories are filled first, then the avatar is awaited, and only then is the item list
	/// built.
	/// </summary>
	protected virtual IEnumerator InitLazyLoadOnAppear() {
		RefreshCategory();
		yield return SetAvatar(Avatar);
		RefreshItemList();
	}

	/// <summary>
	/// The avatar is made visible before setting it, and the UI is rebuilt for the kept category
	/// after the avatar is ready.
	/// </summary>
	protected virtual IEnumerator InitLazyLoadOnUncover() {
		SetAvatarVisible(true);
		yield return SetAvatar(Avatar);
		RefreshUI(selectedCategory);
	}

	protected override IEnumerator OnLazyLoadDone() {
		yield return base.OnLazyLoadDone();
		UpdateForTattooPart();
		if (_shopCamScript != null) {
			// An empty category, "coupon" or "tattoo" uses the "lbub" stage; any other category
			// uses its own name.
			if (selectedCategory.IsNullOrEmpty() || selectedCategory == "coupon" || selectedCategory == "tattoo") {
				_shopCamScript.InitStage("lbub", _bg);
			}
			else {
				_shopCamScript.InitStage(selectedCategory, _bg);
			}
		}
		// Starts with the background in its UI-visible position, which OnClickHideUI and
		// OnClickShowUI slide between.
		_bg.transform.localPosition = new Vector3(-fullscreenBgOffset, 0, 0);
		_singleAvatarContext.GetAvatar().ResetJiggleBones();
		StartCoroutine(_AvatarCameraInitPos());
	}

	/// <summary>
	/// When the panel is inactive, returns a direct-return request and leaves the avatar and the
	/// snapshot untouched. Otherwise it snapshots the current costumes as the defaults that
	/// DressDefaultByCategory and UndressItem restore, then completes the request once the context
	/// has set the avatar and it has been posed.
	/// </summary>
	protected AsyncRequest<bool> SetAvatar(LayeredAvatar avatar) {
		if (isActiveAndEnabled == false) {
			return AsyncRequest<bool>.GetDirectReturn();
		}
		var ar = new AsyncRequest<bool>();

		_curAvatarCostumeInfos = avatar.GetCostumeList();
		StartCoroutine(Util.RunIfAsyncRequestDoneCorutine(_singleAvatarContext.SetAvatar(avatar), (b) => {
			ResetUIShopPreviewAvatarRect();
			ResetAnim();

			// Turns the avatar -25 degrees about Y and puts it at the origin after each set.
			avatar.transform.localEulerAngles = new Vector3(0, -25, 0);
			avatar.transform.localPosition = Vector3.zero;

			ar.Set(true, true);
		}));
		return ar;
	}

	/// <summary>
	/// Uses selectedCategory as a key, so a category must be set by then. Only the first clip of
	/// the gender's asset is used as the base animation. The touch controller lends its animation
	/// map but is disabled; it is switched on only while the UI is hidden.
	/// </summary>
	protected virtual void ResetAnim() {
		LayeredAvatar avatar = _singleAvatarContext.GetAvatar();
		EmotionAnimationController emotionAnimationController = avatar.EmotionAnimationController;

		string animClipPath = avatar.gender == Gender.w ? Def.costumeDefinition.category[selectedCategory].anim_w : Def.costumeDefinition.category[selectedCategory].anim_m;
		AnimationClipHolder animClips = ABManager.LoadAsset<AnimationClipHolder>(animClipPath + ".fbx");
		var emotionInfoMap = new Dictionary<string, EmotionAnimationClipInfo>();

		TouchAvatarAnimController touchAvatarAnimController = avatar.GetComponent<TouchAvatarAnimController>();
		touchAvatarAnimController.cam = _singleAvatarContext.avatarCamera;
		emotionInfoMap.AddRange(touchAvatarAnimController.GetAnimInfoMap());
		touchAvatarAnimController.enabled = false;

		emotionAnimationController.Init(animClips.animationClips[0], emotionInfoMap);
	}

	public virtual void OnClickCategory(int index, bool force = false) {
		string category = ((CategoryListItemContext.DataPrototype)items_category[index]).category;
		// A repeated click is ignored unless force is set, which RefreshUI uses to rebuild anyway.
		if (selectedCategory == category && !force) {
			return;
		}

		selectedCategory = category;
		// Rebuilds each row so that only the clicked index is marked selected; clicking index 2 of
		// 5 marks row 2 and clears the other four.
		for (int i = 0; i < items_category.Count; ++i) {
			var prot = (CategoryListItemContext.DataPrototype)items_category[i];
			items_category[i] = new CategoryListItemContext.DataPrototype(prot.category, prot.hasSelectedCostume, i == index, GameData.Character.gender, prot.needNewMark);
		}
		itemsCategoryGrid.SetCenterItemByIndex(index, 0.01f);
	}

	/// <summary>
	/// Matches the type of each costume currently on the avatar against the category exactly.
	/// </summary>
	bool HasDressCategory(string category) {
		LayeredAvatar avatar = _singleAvatarContext.GetAvatar();
		var costumes = avatar.GetCostumeList();
		for (int i = 0; i < costumes.Count; ++i) {
			if (costumes[i].type == category) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Puts back the first snapshot costume of the category under the key "defualt_" plus its
	/// snapshot index, without applying it, and returns whether one was found.
	/// </summary>
	bool DressDefaultByCategory(string category) {
		LayeredAvatar avatar = _singleAvatarContext.GetAvatar();
		for (int i = 0; i < _curAvatarCostumeInfos.Count; i++) {
			CostumeInfo costumeInfo_origin = _curAvatarCostumeInfos[i];
			if (costumeInfo_origin.type == category) {
				avatar.SetCostume("defualt_" + i, costumeInfo_origin, false);
				return true;
			}
		}
		return false;
	}

	protected void PlayWearingEffectSound(string category) {
		switch (category) {
			case "hr":
				SoundManager.PlayOneShot("WearingHair");
				break;
			case "ft":
				SoundManager.PlayOneShot("WearingShoes");
				break;
			case "eyeAcc":
				SoundManager.PlayOneShot("WearingSunglasses");
				break;
			case "ring":
			case "necklace":
			case "earring":
			case "wrAcc":
				SoundManager.PlayOneShot("WearingJewel");
				break;
			case "bagAcc":
				SoundManager.PlayOneShot("WearingBag");
				break;

			case "eye":
			case "eyebrow":
			case "eyeLine":
			case "eyeShadow":
			case "face":
				SoundManager.PlayOneShot("WearingFace");
				break;
			default:
				// Any category not listed, such as "ub", plays the clothes sound.
				SoundManager.PlayOneShot("WearingClothes");
				break;
		}
	}

	/// <summary>
	/// Records the try-on, then sets the costume without applying it yet.
	/// </summary>
	protected void DressItem(string stockId, bool noAnim = false) {
		if (!selectedDressList.Contains(stockId)) {
			selectedDressList.Add(stockId);
		}

		CostumePrototype costumeDef = Def.costumeDefinition.costumes[stockId];
		selectedDressByPart[costumeDef.type] = stockId;

		LayeredAvatar avatar = _singleAvatarContext.GetAvatar();
		avatar.SetCostume(stockId, false);
		// Keeps the body covered when no one-piece is worn. A missing ub or lb is restored from
		// the snapshot; if neither is worn and neither can be restored, the snapshot "lbub" is put
		// back. For example, with ub worn and no lb but a snapshot lb, lb is restored and the
		// one-piece is not.
		if (HasDressCategory("lbub") == false) {
			bool revert = true;
			if (HasDressCategory("ub") == false) {
				if (DressDefaultByCategory("ub") == true) {
					revert = false;
				}
			}
			else
				revert = false;
			if (HasDressCategory("lb") == false) {
				if (DressDefaultByCategory("lb") == true) {
					revert = false;
				}
			}
			else
				revert = false;
			if (revert) {
				DressDefaultByCategory("lbub");
			}
		}

		if (_shopCamScript != null) {
			// In the coupon category, the camera follows the item's own type, and tattoo items use
			// their first part.
			if (selectedCategory == "coupon") {
				string costumepartType = costumeDef.type;
				if (costumepartType == "tattoo") {
					_shopCamScript.ChangeZoomCamera(costumeDef.part[0], true);
				}
				else {
					_shopCamScript.ChangeZoomCamera(costumepartType, true);
				}
			}
			else if (selectedCategory == "tattoo") {
				_shopCamScript.ChangeZoomCamera(costumeDef.part[0], true);
			}
		}

		// Only after the avatar is applied does a shoe change replay the idle animation. The list
		// update and the sound below run at once and do not wait for it.
		Util.RunIfAsyncRequestDone(this, avatar.Apply(false), (b) => {
			if (costumeDef.type == "ft") {
				DoCategoryChangeAnim();
			}
		});

		UpdateSelectedDressList();
		PlayWearingEffectSound(costumeDef.type);
	}

	protected void UndressItem(string stockId, bool applyAvatar = true) {
		LayeredAvatar avatar = _singleAvatarContext.GetAvatar();
		// Does nothing when the avatar does not wear this stock id. The id stays in
		// selectedDressList and selectedDressByPart.
		if (avatar.HasCostume(stockId)) {
			CostumeInfo undressCostume = avatar.GetCostumeByItemId(stockId);

			bool exceptSkirt = false;

			// exceptSkirt is true when a top or bottom is removed while the opposite half is among
			// the tried-on items; it is passed to HasCommonPart.
			if (undressCostume.type == "lb" || undressCostume.type == "ub") {
				string categoryToFind = undressCostume.type == "lb" ? "ub" : "lb";

				foreach (string itemID in selectedDressList) {
					string _costumeCategory = Def.costumeDefinition.costumes[itemID].type;
					if (_costumeCategory == categoryToFind) {
						exceptSkirt = true;
						break;
					}
				}
			}

			bool defaultExists = false;
			// Every snapshot costume that shares a part with the removed one is restored. The item
			// is removed outright only when nothing is restored.
			for (int i = 0; i < _curAvatarCostumeInfos.Count; i++) {
				CostumeInfo costumeInfo_origin = _curAvatarCostumeInfos[i];
				if (costumeInfo_origin.HasCommonPart(undressCostume, exceptSkirt)) {
					avatar.SetCostume("defualt_" + i, costumeInfo_origin, false);
					defaultExists = true;
				}
			}

			if (!defaultExists)
				avatar.RemoveCostume(stockId);

			// With applyAvatar false, the changes are left unapplied and the list is not updated,
			// so the caller must apply them.
			if (applyAvatar) {
				Util.RunIfAsyncRequestDone(this, avatar.Apply(false), (b) => {
					if (undressCostume.type == "ft") {
						DoCategoryChangeAnim();
					}
				});
				UpdateSelectedDressList();
			}
		}
	}

	protected abstract void UpdateSelectedDressList();

	void ResetUIShopPreviewAvatarRect() {
		if (_shopPreviewAvatarRectScript != null) {
			_shopPreviewAvatarRectScript.avatar = _singleAvatarContext.GetAvatar();
		}
	}

	/// <summary>
	/// Reads the same gender-specific clip as ResetAnim but only swaps the idle clip instead of
	/// reinitialising the controller.
	/// </summary>
	protected void DoCategoryChangeAnim() {
		LayeredAvatar avatar = _singleAvatarContext.GetAvatar();
		string animAssetName = avatar.gender == Gender.w ?
			 Def.costumeDefinition.category[selectedCategory].anim_w
			 :
			 Def.costumeDefinition.category[selectedCategory].anim_m
		 ;
		AnimationClipHolder animClips = ABManager.LoadAsset<AnimationClipHolder>(animAssetName + ".fbx");
		EmotionAnimationController emotionAnimationController = avatar.EmotionAnimationController;
		emotionAnimationController.SetIdle(animClips.animationClips[0]);
	}

	public void OnClickSearch() {
		TasteCatchStagePrototype tc = null;
		// The stage prototype is read from a static field, and only when a fashion show condition
		// sub panel is a child of this panel.
		FashionShowConditionSubPanel fashionShowConditionSubPanel = GetComponentInChildren<FashionShowConditionSubPanel>();
		if (fashionShowConditionSubPanel != null)
			tc = FashionShowConditionSubPanel.stageProto;
		// Without a stage, the search works only in categories that have search tags; otherwise a
		// message is shown.
		if (tc == null && Def.costumeDefinition.searchTags.ContainsKey(selectedCategory) == false) {
			UI.ShowMessageBoxST("CanNotUseSearchOptionInCategory", null);
			return;
		}

		UI.Appear<CostumeSearchOptionDialog>((p) => {
			p.Init(selectedCategory, tc);
		}, (p) => {
			// A dialog closed without an option leaves the current search as it is.
			if (p.searchOpt != null) {
				searchOption = p.searchOpt;
				RefreshItemList();
			}
		});
	}

	public void OnClickSearchReset() {
		searchOption = null;
		RefreshItemList();
	}

	protected void UpdateForTattooPart() {
		var avatar = Avatar;
		if (avatar == null)
			return;

		if (selectedCategory == "tattoo") {
			// While tattoo is selected, body parts named ub_forTattoo and lb_forTattoo are added
			// with the gender name plus "_def"; otherwise they are removed.
			avatar.SetPart(PartType.Body, "ub_forTattoo", GameData.Character.gender.ToString() + "_def");
			avatar.SetPart(PartType.Body, "lb_forTattoo", GameData.Character.gender.ToString() + "_def");
		}
		else {
			avatar.RemovePart(PartType.Body, "ub_forTattoo");
			avatar.RemovePart(PartType.Body, "lb_forTattoo");
		}

		Util.RunIfAsyncRequestDone(this, avatar.Apply(false), (b) => {
			// Checks the category again after apply, so no blink is added if the category changed
			// meanwhile. An existing BlinkMaterial is reused rather than added twice.
			if (selectedCategory == "tattoo") {
				if (avatar.transform.Find("ub_forTattoo").gameObject.GetComponent<BlinkMaterial>() == null) {
					avatar.transform.Find("ub_forTattoo").gameObject.AddComponent<BlinkMaterial>();
				}
				if (avatar.transform.Find("lb_forTattoo").gameObject.GetComponent<BlinkMaterial>() == null) {
					avatar.transform.Find("lb_forTattoo").gameObject.AddComponent<BlinkMaterial>();
				}
			}
		});
	}

	public void OnClickHideUI() {
		// Input stays blocked until the camera roll completes.
		UI.BlockInput();
		isHideUI = true;

		_shopPreviewAvatarRectScript.lockZoomCam = true;

		hidedUIs = new List<CanvasGroup>();
		// Fades out each active child except the show button; children without a CanvasGroup are
		// still listed as null.
		for (int i = 0; i < transform.childCount; ++i) {
			Transform child = transform.GetChild(i);
			if (child.gameObject == _showUIBtn) {
				continue;
			}
			if (child.gameObject.activeInHierarchy == false)
				continue;
			CanvasGroup canvasGroup = child.GetComponent<CanvasGroup>();
			hidedUIs.Add(canvasGroup);
			if (canvasGroup != null) {
				HideCanvasGroup(canvasGroup);
			}
		}

		UI.HideStatusBar();

		FashionShowConditionSubPanel fashionShowConditionSubPanel = GetComponentInChildren<FashionShowConditionSubPanel>();
		if (fashionShowConditionSubPanel != null) {
			hidedSubPanel = fashionShowConditionSubPanel.gameObject;
			fashionShowConditionSubPanel.gameObject.SetActive(false);
		}

		_singleAvatarContext.GetAvatar().GetComponent<TouchAvatarAnimController>().enabled = true;

		ShowCanvasGroup(_showUIBtn.GetComponent<CanvasGroup>());

		prevOffsetH = targetCamera.targetHOffset;
		// For 0.35 seconds the horizontal offset rolls to 0 with a high rotation threshold, then
		// the threshold is reset to 1 and input is unblocked.
		Util.RollUp(this, 0.35f, targetCamera.targetHOffset, 0, v => {
			targetCamera.rotationSpeedInThreshold = 1000;
			targetCamera.targetHOffset = v;
		}, null,null,()=>{
			targetCamera.rotationSpeedInThreshold = 1;
			UI.UnblockInput();
		});

		// The background slides from -150 to 0 along with the camera.
		Util.RollUp(this, 0.35f, new Vector3(-fullscreenBgOffset, 0, 0), Vector3.zero, v => {
			_bg.transform.localPosition = v;
		});
	}

	public void OnClickShowUI() {
		UI.BlockInput();

		isHideUI = false;
		_shopPreviewAvatarRectScript.lockZoomCam = false;

		for (int i = 0; i < hidedUIs.Count; ++i) {
			CanvasGroup canvasGroup = hidedUIs[i];
			if (canvasGroup != null) {
				ShowCanvasGroup(canvasGroup);
			}
		}

		UI.ShowStatusBar();

		if (hidedSubPanel != null) {
			hidedSubPanel.SetActive(true);
			hidedSubPanel = null;
		}

		_singleAvatarContext.GetAvatar().GetComponent<TouchAvatarAnimController>().enabled = false;
		HideCanvasGroup(_showUIBtn.GetComponent<CanvasGroup>());

		// Rolls the offset back to the value saved on hide, and turns on IK look-at only when the
		// roll is done.
		Util.RollUp(this, 0.35f, targetCamera.targetHOffset, prevOffsetH, v => {
			targetCamera.rotationSpeedInThreshold = 1000;
			targetCamera.targetHOffset = v;
		}, null,null,()=>{
			targetCamera.rotationSpeedInThreshold = 1;
			UI.UnblockInput();
			_singleAvatarContext.GetAvatar().IKLookAt = true;
		});

		Util.RollUp(this, 0.35f, Vector3.zero, new Vector3(-fullscreenBgOffset, 0, 0), v => {
			_bg.transform.localPosition = v;
		});
	}

	/// <summary>
	/// Fades alpha from 1 to 0 over 0.2 seconds and then deactivates the object.
	/// </summary>
	protected void HideCanvasGroup(CanvasGroup canvasGroup) {
		Util.RollUp(this, 0.2f, 1, 0, v => {
			canvasGroup.alpha = v;
		}, null, null, () => {
			canvasGroup.gameObject.SetActive(false);
		});
	}

	protected void ShowCanvasGroup(CanvasGroup canvasGroup) {
		// Activated first so that the 0.2 second fade-in is visible.
		canvasGroup.gameObject.SetActive(true);

		Util.RollUp(this, 0.2f, 0, 1, v => {
			canvasGroup.alpha = v;
		});
	}

	/// <summary>
	/// A non-empty category argument overrides selectedCategory. For example, with
	/// selectedDressByPart {"hr":"h1","ft":"f2"} and category "hr", f2 is re-dressed, the hr tab is
	/// clicked with force, and the row holding h1 is clicked.
	/// </summary>
	protected virtual void RefreshUI(string category = null, string itemId = null, bool force = false) {
		RefreshCategory();
		var c = category.IsNullOrEmpty() ? selectedCategory : category;
		RecoverDressState(c, selectedDressByPart);
		if (!c.IsNullOrEmpty()) {
			var index = -1;
			for (int i = 0; i < items_category.Count; i++) {
				if (((CategoryListItemContext.DataPrototype)items_category[i]).category == c) {
					index = i;
					break;
				}
			}
			if (index > -1)
				OnClickCategory(index, force);
		}
		// The given itemId wins; otherwise the stored item of the now-selected category is used.
		var s = itemId;
		if (s.IsNullOrEmpty()) {
			s = selectedDressByPart.ContainsKey(selectedCategory) ? selectedDressByPart[selectedCategory] : null;
		}
		if (!s.IsNullOrEmpty()) {
			var index = -1;
			for (int i = 0; i < items.Count; i++) {
				var a = items[i] as StockListItemUIAdapter;
				if (a.GetStockId() == s) {
					index = i;
					break;
				}
			}
			if (index > -1)
				OnClickStockItem(index);
		}
	}

	/// <summary>
	/// The parameter has the same name as the field. The given category is skipped, since RefreshUI
	/// reselects it through its tab. The avatar is applied once at the end, and only if some
	/// costume was set.
	/// </summary>
	protected void RecoverDressState(string category, Dictionary<string, string> selectedDressByPart) {
		LayeredAvatar avatar = Avatar;
		bool dirty = false;
		for (int i = 0; i < items_category.Count; i++) {
			CategoryListItemContext.DataPrototype context = (CategoryListItemContext.DataPrototype)items_category[i];
			if (context.category == category)
				continue;
			if (selectedDressByPart.ContainsKey(context.category)) {
				dirty = true;
				context.isSelect = true;
				items_category[i] = context;
				avatar.SetCostume(selectedDressByPart[context.category], false);
			}
		}
		if (dirty)
			avatar.Apply(false);
	}

	public abstract void OnClickStockItem(int index);
	public abstract void OnClickUndress(int index);

	public abstract void OnClickAllSetWear(int index);

	protected void DressSave() {
		LayeredAvatar avatar = _singleAvatarContext.GetAvatar();

		// Face and skin colour are synced whether or not this is the main avatar, but the
		// DressChange packet is sent only for the main avatar.
		AvatarManager.KeepFaceAndSkinColorSameMainAndGameAvatar(avatar.IsMainAvatar);
		if (!avatar.IsMainAvatar) {
			return;
		}

		new Packet.DressChange(avatar.GetCostumeList()).Send();
	}
}
