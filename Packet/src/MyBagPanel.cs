/*
 * Drives a dress-up panel that lists the costumes the player owns by category, puts them on or
 * takes them off a single avatar, and runs a dye mode that recolors the palette slots of one
 * costume. Owned items flow from gameDataProvider through categoryList and stockList into
 * items_category and items, and RefreshItemList rebuilds the visible list and marks whatever the
 * avatar currently wears. Dye mode starts in OnClickDyeMode, which reads _dyeTargetIcon, so
 * RefreshDyeTargetIcon must have run first. It works on a serialized copy of the item, so
 * OnClickDyeItem can preview colors on the avatar and CancelDyeItemByNeedTabIndex can undo them
 * from the untouched original. OnClickDye gathers the chosen palettes and either confirms through
 * DyeConfirmPanel or, in VolatilityMode, writes them onto the copy directly; the panel also takes
 * share screenshots and checks required parts.
 */
using System;
using System.CodeDom;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MyBagPanel : DressRoomPanelBase {
	/// <summary>
	/// Orders list entries in this sequence: costumes flagged new come first; then, only when both
	/// are face or skinColor, higher grade comes first; then higher lev comes first; finally names
	/// are compared in ascending order. An entry without an owned item uses its costumeId as the
	/// key, so owned and unowned entries sort together.
	/// </summary>
	private class CostumeCompare : IComparer<MyBagListItemContextBase.DataPrototype> {

		public int Compare(MyBagListItemContextBase.DataPrototype x, MyBagListItemContextBase.DataPrototype y) {

			string xitemId=null;
			if ( x.item != null )
				xitemId = x.item.itemId;
			else 
				xitemId = x.costumeId;

			string yitemId=null;
			if ( y.item != null )
				yitemId = y.item.itemId;
			else 
				yitemId = y.costumeId;

			// New costumes sort before old ones. When both or neither are new, the comparison
			// falls through to grade and lev.
			if( GameData.Items.IsNewCostumeId(xitemId) && !GameData.Items.IsNewCostumeId(yitemId) ) {
				return -1;
			} else if ( ! GameData.Items.IsNewCostumeId(xitemId) && GameData.Items.IsNewCostumeId(yitemId) ) {
				return 1;
			}

			// These lookups have a key because the only caller sorts entries taken from stockList,
			// which keeps only items whose itemId has a costume definition.
			var xCost = Def.costumeDefinition.costumes [ xitemId ];
			var yCost = Def.costumeDefinition.costumes [ yitemId ];
			// Grade breaks ties only when both sides are face or skinColor. For example, face
			// grade 3 against skinColor grade 1 returns -1, but face against any other type skips
			// straight to lev.
			if ( xCost.type == "face" || xCost.type == "skinColor" ) {
				if ( yCost.type == "face" || yCost.type == "skinColor" ) {
					if ( xCost.grade > yCost.grade )
						return -1;
					else if ( xCost.grade < yCost.grade )
						return 1;
				}
			}
			// Higher lev first, for example lev 5 before lev 2; equal levs fall through to the
			// name.
			if ( xCost.lev > yCost.lev ) {
				return -1;
			} else if ( xCost.lev < yCost.lev ) {
				return 1;
			}
			// The last tie-break is string CompareTo on the localized names, ascending.
			string xName = ST.GetCostumeName( xitemId );
			string yName = ST.GetCostumeName( yitemId );
			return xName.CompareTo( yName );
		}
	}

	/// <summary>
	/// Dye-mode area. It is re-activated whenever a category is set and whenever the panel appears.
	/// </summary>
	[SerializeField] protected GameObject	_areaDyeMode = null;

	[SerializeField] protected ListItemSource	items_dye;
	[SerializeField] protected ListItemSource	items_dyeNeed;

	/// <summary>
	/// DyeModeChange always sets _InventoryObjs and _DyeObjs to opposite states, and other methods
	/// test whether _DyeObjs is active in the hierarchy to tell if dye mode is showing.
	/// </summary>
	[SerializeField] protected GameObject	_InventoryObjs = null;
	[SerializeField] protected GameObject	_DyeObjs = null;

	/// <summary>
	/// Enabled only while the focused worn item can be dyed. RefreshItemList, OnClickStockItem and
	/// OnClickUndress keep it in step.
	/// </summary>
	[SerializeField] public Button dyeModeBtn;
	[SerializeField] protected UIShopIcon	_iconDyeTargetItem = null;
	[SerializeField] protected Text			_labelDyeTargetItemName = null;

	[SerializeField] private Button _btnIconCapture = null;

	/// <summary>
	/// Source of owned items and of the costume list. Init builds it from the avatar, and
	/// ApplyDummyMyBag replaces it with a dummy provider.
	/// </summary>
	public GameDataProvider gameDataProvider = null;

	public int initCategoryIndexForTutorial = 0;

	/// <summary>
	/// When true, OnClickDye skips the confirm dialog and applies palettes locally. InitLazyLoad
	/// clears it, and ApplyDummyMyBag sets it.
	/// </summary>
	public bool VolatilityMode { get; set; }

	/// <summary>
	/// Shows the icon capture button on appear and makes hardware back ask for confirmation. It is
	/// cleared when the panel disappears.
	/// </summary>
	public bool IconCaptureMode { get; set; }

	/// <summary>
	/// Index into items_dyeNeed of the slot tab whose colors items_dye currently lists.
	/// </summary>
	private int selectedDyeNeedTabIdx;

	// Items dyeMode to cancel
	private CItem dyeTargetItemOrg = null;
	/// <summary>
	/// dyeTargetItemOrg keeps the palettes as they were when dye mode opened and is used to restore
	/// slots. The clone receives every preview change and is the item shown and dyed.
	/// </summary>
	private CItem dyeTargetItemClone = null;

	/// <summary>
	/// Pooled icon holding the dye target item. OnClickDyeMode reads its item.
	/// </summary>
	private MyBagListItemContextBase _dyeTargetIcon;

	[SerializeField] private PrefabLoader _prefabLoader;

	/// <summary>
	/// The getter returns the backing field directly. The setter goes through the base setter and
	/// then also reactivates the dye area.
	/// </summary>
	public override string selectedCategory {
		get {
			return _selectedCategory;
		}

		set {
			base.selectedCategory = value;
			if (_areaDyeMode != null)
				_areaDyeMode.SetActive(true);
		}
	}
	
	/// <summary>
	/// Builds categories in definition order, keeping one only if at least one owned item with a
	/// costume definition belongs to it. The inner break adds each category at most once, and no
	/// owned items gives an empty list.
	/// </summary>
	public override List<CategoryListItemAdapter> categoryList {
		get {
			List<CategoryListItemAdapter> result = new List<CategoryListItemAdapter>();

			List<CItem> havingCostumes = gameDataProvider.Items;
				
			foreach (var data in Def.costumeDefinition.category) {
				foreach (var costume in havingCostumes) {
					if ( ! Def.costumeDefinition.costumes.ContainsKey(costume.itemId) )
						continue;
					CostumePrototype cp = Def.costumeDefinition.costumes[costume.itemId];
					if ( cp.IsEnsureCategory(data.Key) ) {
						result.Add(data.Value);
						break;
					}
				}
			}
				
			return result;
		}
	}

	
	/// <summary>
	/// Shown only if the item is not expired, has a costume definition, and passes IsSameGender.
	/// </summary>
	bool IsDisplayable(StockListItemAdapter adapter) {
		return !adapter.IsExpired() 
			&& Def.costumeDefinition.costumes.ContainsKey(adapter.GetStockId()) 
			&& adapter.IsSameGender();
	}

	/// <summary>
	/// Filters the owned items in provider order. CItem is passed as the adapter itself, which is
	/// why RefreshItemList can cast entries back to CItem.
	/// </summary>
	public override List<StockListItemAdapter> stockList { 
		get {
			var result = new List<StockListItemAdapter>();
			for ( int i=0; i < gameDataProvider.Items.Count; ++i ) {
				CItem item = gameDataProvider.Items[ i ]; 
				if ( IsDisplayable(item) ) 
					result.Add( item );
			}
			return result;
		} 
	}

	/// <summary>
	/// Wires the list binders so each row receives its data, its index and its click handlers, then
	/// starts in inventory mode. GetComponent is called on both dye lists without the null checks
	/// used above, so the panel relies on both being set.
	/// </summary>
	protected override void Awake() {
		base.Awake();

		if (items_dye != null) {
			items_dye.Binder = (index, gameObject, dataObject) => {
				var item = gameObject as DyeListItemContext;
				item.data = (DyeListItemContext.DataPrototype)dataObject;
				item.index = index;
				item.OnClickHandler = OnClickDyeItem;
				item.OnUnSelectHandler = OnUnselectDyeItem;
			};
		}

		if (items_dyeNeed != null) {
			items_dyeNeed.Binder = (index, gameObject, dataObject) => {
				var item = gameObject as DyeNeedListItemContext;
				item.data = (DyeNeedListItemContext.DataPrototype)dataObject;
				item.index = index;
				item.OnClickHandler = OnClickDyeNeedTab;
			};
		}

		// Inventory is shown and dye objects are hidden before any data arrives.
		DyeModeChange (false);

		itemsDyeGrid = items_dye.GetComponent<UIGridEx>();
		itemsDyeNeedGrid = items_dyeNeed.GetComponent<UIGridEx>();
	}

	#region LIFECYCLE_METHODS
	/// <summary>
	/// Refreshes only when returning from an opaque full-screen panel while the inventory, not dye
	/// mode, is showing.
	/// </summary>
	protected override void OnUncoverStart(bool fromOpaqueFullScreen) {
		TutorialManager.Instance.OnPanelEventFired(this, PanelEventType.UncoverStart);

		if(fromOpaqueFullScreen && _InventoryObjs.activeInHierarchy)
			RefreshUI(selectedCategory, force: true);
	}

	/// <summary>
	/// True only for this exact type; any subclass returns false.
	/// </summary>
	public override bool IsLogicalMasterPanel() {
		return GetType() == typeof(MyBagPanel);
	}

	protected override void OnActiveInBack() {	
		base.OnActiveInBack();

		if(_InventoryObjs.activeInHierarchy)
			RefreshUI(selectedCategory, force: true);
	}

	/// <summary>
	/// Switches between the inventory UI and the dye UI. It is virtual so subclasses can extend it.
	/// </summary>
	protected virtual void DyeModeChange(bool isDyeMode) {
		_InventoryObjs.SetActive(!isDyeMode);
		_DyeObjs.SetActive(isDyeMode);
	}

	/// <summary>
	/// Checks run in order. With no action, hidden UI is restored first, then an open dye mode is
	/// reset and closed, and either case consumes back. Icon capture mode defers to base until the
	/// message box is answered. The remaining branches tidy up and fall through to base.
	/// </summary>
	public override bool OnHardwareBack(System.Action action = null) {
		if ( action == null && isHideUI ) {
			OnClickShowUI();
			return true;
		}

		if (action == null && _DyeObjs != null && _DyeObjs.activeInHierarchy) {
			OnClickDyeReset ();
			DyeModeChange(false);
			RefreshItemList(true);
			return true;
		}

		if (IconCaptureMode) {
			// Returns true at once. base.OnHardwareBack runs later from the message box callback
			// with the same action.
			UI.ShowMessageBoxST("NotTakeShootIcon", () => base.OnHardwareBack(action), true);
			return true;
		} else if ( isHideUI ) {
			OnClickShowUI();
		} else if (_DyeObjs != null && _DyeObjs.activeInHierarchy) {
			DyeModeChange(false);

			// Restores every slot to its original or default palette before leaving dye mode.
			for (int i = 0; i < items_dyeNeed.Count; ++i) {
				CancelDyeItemByNeedTabIndex(i);
			}
		}

		return base.OnHardwareBack(action);
	}

	protected override void OnAppearStart()
	{
		base.OnAppearStart();
		if (_btnIconCapture != null) {
			_btnIconCapture.gameObject.SetActive(IconCaptureMode);
		}

		// The share reward UI refreshes only when its object is assigned.
		if (_snsShareRewardObj != null) {
			RefreshSNSShareUI();
		}
			
		if (_areaDyeMode != null)
			_areaDyeMode.SetActive(true);
	}

	/// <summary>
	/// Re-shows the child named "Shop Button", ends icon capture mode and releases the pooled dye
	/// target icon.
	/// </summary>
	protected override void OnDisappearStart() {
		base.OnDisappearStart();

		transform.Find("Shop Button").gameObject.SetActive(true);

		IconCaptureMode = false;

		UnspawnDyeTargetIcon();
	}

	/// <summary>
	/// Cleared before the base load, so only a later ApplyDummyMyBag turns it back on.
	/// </summary>
	protected override IEnumerator InitLazyLoad(bool appearing) {
		VolatilityMode = false;
		yield return base.InitLazyLoad(appearing);
	}

	/// <summary>
	/// After loading, categories and items are rebuilt unless dye mode is showing, which leaves the
	/// dye selection intact.
	/// </summary>
	protected override IEnumerator OnLazyLoadDone() {
		yield return base.OnLazyLoadDone();
		if (_DyeObjs == null || !_DyeObjs.activeInHierarchy) {
			RefreshCategory();
			RefreshItemList(true);
		}
	}

	/// <summary>
	/// An inventory change reloads the owned items into the provider.
	/// </summary>
	protected override void OnChangeItemInventory() {
		gameDataProvider.LoadHavingItems();
	}

	/// <summary>
	/// Hook run in RefreshCategory before any tab is added; it is empty here for subclasses.
	/// </summary>
	protected virtual void RegisterFirstCategoryHook() {
		
	}

	#region LIST_PROCESS_METHODS

	/// <summary>
	/// Rebuilds the category tabs from categoryList. A tab shows the new mark if any owned item in
	/// that category is flagged new, and it is marked selected when it matches selectedCategory.
	/// </summary>
	protected override void RefreshCategory() {

		items_category.Clear();

		RegisterFirstCategoryHook();

		foreach (var data in categoryList) {
			bool visibleNew = false;

			// Stops at the first new item found. Items with no costume prototype are skipped.
			foreach ( CItem item in gameDataProvider.Items ) {
				var costumeDef = item.GetCostumePrototype();
				if ( costumeDef == null )
					continue;
				
				if ( costumeDef.IsEnsureCategory( data.GetCategory() ) ) {
					if ( (GameData.Items.IsNewCostumeId( item.itemId )) ) {
						visibleNew = true;
						break;
					}
				}				  
			}
		
			items_category.Add (new CategoryListItemContext.DataPrototype (
				data.GetCategory (),
				false,
				data.GetCategory () == selectedCategory,
				GameData.Character.gender,
				visibleNew
			));

		}

		// 추가된 첫번째 카테고리 개체를 선택해준다
		if (selectedCategory.IsNullOrEmpty()) {
			// The first entry is copied out, flagged and written back so the list stores the
			// change. _selectedCategory is set directly, so neither the base setter nor the
			// dye-area activation runs.
			CategoryListItemContext.DataPrototype data = (CategoryListItemContext.DataPrototype)items_category [0];
			data.isSelect = true;
			items_category[0] = data;

			_selectedCategory = data.category;

			itemsCategoryGrid.SetCenterItemByIndex (0);
		}
	}
	#endregion
	#endregion
	#region DRESS_METHODS

	/// <summary>
	/// Clears the selection so that RefreshCategory later selects the first tab. It then builds a
	/// provider from the avatar's current costumes and loads the owned items.
	/// </summary>
	public override void Init(LayeredAvatar avatar) {
		base.Init (avatar);
		_selectedCategory = null;
		gameDataProvider = new GameDataProvider(avatar.GetCostumeList());
		gameDataProvider.LoadHavingItems();
	}

	/// <summary>
	/// Owned items are reloaded on every refresh before the base rebuild.
	/// </summary>
	protected override void RefreshUI(string category = null, string itemId = null, bool force = false) {
		gameDataProvider.LoadHavingItems();
		base.RefreshUI(category, itemId, force);
	}

	/// <summary>
	/// Strips the avatar and re-applies the saved costume infos under keys "default_" plus the
	/// index; for example, three infos give default_0, default_1 and default_2. It then saves and
	/// refreshes.
	/// </summary>
	public void OnClickReset() {
		LayeredAvatar avatar = _singleAvatarContext.GetAvatar();
		avatar.ResetCostume();

		for (int i = 0; i < _curAvatarCostumeInfos.Count; ++i) {
			avatar.SetCostume ("default_" + i, _curAvatarCostumeInfos [i]);
		}
		avatar.Apply();

		DressSave();

		RefreshItemList();
	}

	/// <summary>
	/// Rebuilds each color entry with only the first one selected, reverts every slot tab to its
	/// original or default palette, then scrolls to the first color.
	/// </summary>
	public void OnClickDyeReset() {

		for (int i = 0; i < items_dye.Count; ++i) {
			var change = (DyeListItemContext.DataPrototype)items_dye[i];
			items_dye[i] = new DyeListItemContext.DataPrototype() {
				colorName = change.colorName,
				dyeType = change.dyeType,
				paletteInfo = change.paletteInfo,
				isLocked = change.isLocked,
				isSelected = i == 0
			};
		}

		for (int i = 0; i < items_dyeNeed.Count; ++i) {
			CancelDyeItemByNeedTabIndex (i);
		}

		itemsDyeGrid.SetCenterItemByIndex (0, 0.01f);
	}

	/// <summary>
	/// Enters dye mode for the item of _dyeTargetIcon. One tab is built per costume slot that
	/// qualifies, and each tab gets the palette already saved on the item or a default one.
	/// </summary>
	public void OnClickDyeMode() {
		DyeModeChange(true);

		items_dyeNeed.Clear();
		selectedDyeNeedTabIdx = 0;

		var dataPrototype = _dyeTargetIcon;

		dyeTargetItemOrg = dataPrototype.item;
		// A serialize-then-deserialize round trip gives a separate CItem, so preview edits leave
		// the original untouched.
		dyeTargetItemClone = JsonMapper.Deserialize<CItem>(JsonMapper.Serialize<CItem>(dataPrototype.item));

		var def = Def.costumeDefinition.costumes [dataPrototype.item.itemId];

		List<DyeNeedListItemContext.DataPrototype> dataList = new List<DyeNeedListItemContext.DataPrototype>();

		if ( def.dyeCnt != null ) {
			var costumeInfo = dataPrototype.item.GetCostumeInfo ();
			// Slot i qualifies only when p[i] is not null, dyeCnt has an index i, and that entry
			// has a value. For example, p with three entries and dyeCnt [10, null] yields one tab,
			// for slot 0.
			for (int i = 0; i < costumeInfo.p.Count; ++i) {
				if ( costumeInfo.p [i] == null )
				  continue;
				if ( def.dyeCnt.Count <= i )
					continue;
				if ( ! def.dyeCnt [i].HasValue )
					continue;

				var data 				= new DyeNeedListItemContext.DataPrototype();
				// The first tab added is the selected one, since selectedDyeNeedTabIdx is 0 and
				// dataList is empty at that point.
				data.selected 			= ( selectedDyeNeedTabIdx == dataList.Count );
				data.slotId				= i;
				data.pixelCnt 		 	= def.dyeCnt [i].Value;

				// A palette saved on the item for this slot wins. Otherwise, for each part in
				// turn, the default palette is looked up for the costume's own part type, then
				// Skin, Face and Body, stopping at the first part that yields one.
				if ( dataPrototype.item.palettes != null && dataPrototype.item.palettes.ContainsKey ( i.ToString() ) ) {
					data.setDyePaletteName = dataPrototype.item.palettes [i.ToString()];
				} else {
					var avatar = _singleAvatarContext.GetAvatar ();
					for (int j = 0; j < def.part.Count; ++j) {
						data.setDyePaletteName = avatar.GetDefaultPalette ((def.IsFaceCostume () ? PartType.Face : PartType.Body), def.part [j].ToString (), i);

						if ( data.setDyePaletteName == null )
							data.setDyePaletteName = avatar.GetDefaultPalette (PartType.Skin, def.part [j].ToString (), i);
						if ( data.setDyePaletteName == null )
							data.setDyePaletteName = avatar.GetDefaultPalette (PartType.Face, def.part [j].ToString (), i);
						if ( data.setDyePaletteName == null )
							data.setDyePaletteName = avatar.GetDefaultPalette (PartType.Body, def.part [j].ToString (), i);
						
						if ( data.setDyePaletteName != null )
							break;
					}
				}

				dataList.Add (data);
			}
		}

		// With no dyeable slot, a message is shown and the panel goes back to inventory.
		if (dataList.Count == 0) {
			UI.ShowMessageBoxST ("CanNotDyeItem");
			DyeModeChange (false);
			return;
		}

		// Tabs are ordered by pixelCnt, highest first. List.Sort is unstable, so tabs with equal
		// counts keep no guaranteed order.
		dataList.Sort (delegate(DyeNeedListItemContext.DataPrototype x, DyeNeedListItemContext.DataPrototype y) {
			if (x.pixelCnt > y.pixelCnt) {
				return -1;
			}
			else if (x.pixelCnt < y.pixelCnt) {
				return 1;
			}
			return 0;
		});

		items_dyeNeed.AddRange (dataList);

		// The icon and name come from the clone, so they follow the previewed palettes.
		_iconDyeTargetItem.Init(dyeTargetItemClone.itemId, dyeTargetItemClone.GetCostumeInfo ());
		_labelDyeTargetItemName.text = ST.GetCostumeName( dyeTargetItemClone.itemId );

		RefreshDyeItemList ();
	}

	/// <summary>
	/// Loads the pooled prefab if needed and points it at the item. This is the item that
	/// OnClickDyeMode will dye.
	/// </summary>
	private void RefreshDyeTargetIcon(CItem item) {
		_prefabLoader.EnsureLoad();
		_dyeTargetIcon = _prefabLoader.GetObject<MyBagListItemContextBase>();
		((DressRoomStockListItemContext)_dyeTargetIcon).data = new MyBagListItemContextBase.DataPrototype() { item = item };
	}

	private void UnspawnDyeTargetIcon() {
		_prefabLoader.Dispose();
	}

	/// <summary>
	/// Collects each tab that has a chosen palette into DyeConsumeInfo entries. If no tab has one,
	/// nothing happens.
	/// </summary>
	public void OnClickDye() {
		
		Dictionary<string, List<DyeConsumeInfo>> dyeConsumes = new Dictionary<string, List<DyeConsumeInfo>>();
		var targetDyeItem = dyeTargetItemClone;

		for (int i = 0; i < items_dyeNeed.Count; ++i) {
			var dataPrototype = (DyeNeedListItemContext.DataPrototype)items_dyeNeed[i];
			if ( !dataPrototype.setDyePaletteName.IsNullOrEmpty() ) {
				var data = new DyeConsumeInfo();
				data.slotId = dataPrototype.slotId;
				data.paletteName =  dataPrototype.setDyePaletteName;

				// Only one key is ever used, targetDyeItem.id, so the dictionary holds at most one
				// list.
				if ( ! dyeConsumes.ContainsKey(targetDyeItem.id) ){
					dyeConsumes.Add(targetDyeItem.id, new List<DyeConsumeInfo>() );
				}
				dyeConsumes[targetDyeItem.id].Add(data);
			}
		}

		if ( dyeConsumes.IsNullOrEmpty() ) {
			return;
		}

		// Shared completion path. It puts the clone's costume info on the avatar, then saves if
		// this is the main avatar; otherwise it copies changed items the main avatar also wears
		// onto it and sends a DressChange. Finally it leaves dye mode and refreshes. r is null in
		// VolatilityMode.
		Action<Packet.DressDye.ReceiveData> callback = delegate(Packet.DressDye.ReceiveData r) {

			LayeredAvatar avatar = _singleAvatarContext.GetAvatar();

			// SetCostume runs once per key, each time with the clone's current costume info.
			foreach( var pairs in dyeConsumes ){
				avatar.SetCostume (pairs.Key, targetDyeItem.GetCostumeInfo (), false);
			}


			avatar.Apply();

			if ( Avatar.IsMainAvatar ) {
				DressSave();
			} else if ( r != null ) {
				bool changed = false;
				// Only changed items the main avatar wears are copied over. If there are none,
				// changed stays false and no packet is sent.
				LayeredAvatar mainavatar = AvatarManager.GetMainAvatarNoChangeAppliedAvatar();
				for ( int i=0; i < r.changedItems.Count; ++i ) {
					CItem citem = r.changedItems[ i ];
					if ( mainavatar.GetCostumeByItemId( citem.itemId ) != null ) {
						mainavatar.SetCostumeByItemId( citem.itemId, Avatar.GetCostumeByItemId( citem.itemId ) );
						changed = true;
					}
				}
				if ( changed ) {	
					mainavatar.IsNeedToReload = true;
					new Packet.DressChange( mainavatar.GetCostumeList() ).Send();
				}
			}

			gameDataProvider.Costumes = avatar.GetCostumeList ();

			_InventoryObjs.SetActive(true);
			_DyeObjs.SetActive(false);

			RefreshItemList ();
			OnDressDyeComplete( r != null ? r.changedItems : new List<CItem>() );
		};

		// Normal mode hands the callback to DyeConfirmPanel. VolatilityMode writes each chosen
		// palette onto the clone by slot id and calls the callback with null at once.
		if ( !VolatilityMode ) {
			UI.Appear<DyeConfirmPanel>((p) => p.Init(dyeConsumes, callback));
		} else {
			for (int i = 0; i < items_dyeNeed.Count; ++i) {
				var dataPrototype = (DyeNeedListItemContext.DataPrototype)items_dyeNeed[i];
				if ( !dataPrototype.setDyePaletteName.IsNullOrEmpty() ) {
					if ( targetDyeItem.palettes == null )
						targetDyeItem.palettes = new Dictionary<string, string>();
					targetDyeItem.palettes[dataPrototype.slotId.ToString()] = dataPrototype.setDyePaletteName;
				}
			}
			callback(null);
		}
	}

	/// <summary>
	/// Hook called after dyeing, with the changed items or an empty list when none were returned.
	/// </summary>
	protected virtual void OnDressDyeComplete(List<CItem> changedItems) {
		
	}

	/// <summary>
	/// Rebuilds items for the selected category and marks the entries the avatar already wears;
	/// select_index records the worn entry for centering. "hope" and "recommend" list a stage's
	/// desired or recommended ids, "prev" lists saved previous costumes, and any other category
	/// lists owned items sorted by CostumeCompare.
	/// </summary>
	protected override void RefreshItemList (bool resetPos = true) {
		base.RefreshItemList (resetPos);

		Dictionary<string, bool> curAvatarCostume = GetCurAvatarCostumeMap ();

		var items_organized = new List<MyBagListItemContextBase.DataPrototype>();
		items.Clear ();

		int select_index = 0;

		// These two categories fill the list only for a FashionShowMyBagPanel; otherwise items
		// stays empty.
		if (selectedCategory == "hope" || selectedCategory == "recommend") {

			if (this is FashionShowMyBagPanel) {

				bool hasHaving = false;

				FashionShowMyBagPanel panel = this as FashionShowMyBagPanel;
				SingleModeStagePrototype stageproto = panel.stage;

				var array = (selectedCategory == "hope" ? stageproto.desireItems : stageproto.recommendItems);
				for (int i = 0; i < array.Count; ++i) {

					if (GameData.Items.HaveItemByItemId (array [i])) {
						var item = GameData.Items.GetItemByItemId (array [i]);
						// "Worn" is decided by itemId through the map from GetCurAvatarCostumeMap.
						bool alreadySet = AlreadySetCostume (item, curAvatarCostume);

						if (alreadySet) {
							select_index = items.Count;

							// A worn item that can be dyed becomes the dye target and enables the
							// dye button.
							if (dyeModeBtn != null) {
								bool canDye = item.CanDye ();
								dyeModeBtn.interactable = ( canDye );

								if ( canDye )
									RefreshDyeTargetIcon (item);
							}

							hasHaving = true;
						}

						items_organized.Add (new MyBagListItemContextBase.DataPrototype () {
							item = item,
							isSelect = alreadySet,
						});
					} else {
						// An unowned id keeps only its costumeId, which OnClickStockItem uses to
						// open the acquisition dialog.
						items_organized.Add (new MyBagListItemContextBase.DataPrototype () {
							costumeId = array [i],
							isSelect = false
						});
					}
				}

				foreach (var viewdata in items_organized)
					items.Add (viewdata);

				var dyetype = DyeType.costume;
				if ( hasHaving ) {
					var viewdata = (MyBagListItemContextBase.DataPrototype)items [select_index];
					if (viewdata.item != null) {
						dyetype = viewdata.item.GetCostumePrototype ().dyeType;
					} else if (!viewdata.costumeId.IsNullOrEmpty ()) {
						dyetype = Def.costumeDefinition.costumes [viewdata.costumeId].dyeType;
					}	
				} else {
					dyeModeBtn.interactable = false;
				}
			}
		} else if (selectedCategory =="prev") {

			// The source depends on the subclass. For any other panel, prevCostumes stays null and
			// nothing is listed.
			List<string> prevCostumes = null;
			bool hasHaving = false;
     
			if (this is FashionShowMyBagPanel) {
				FashionShowMyBagPanel panel = this as FashionShowMyBagPanel;
				prevCostumes = UserPrefs.GetSingleModeStagePrevCostumes (panel.chapterIdx, panel.npcIdx, panel.stageNum);
			} else if ( this is ContestMyBagPanel ) {
				prevCostumes = UserPrefs.GetContestPrevCostumes(Singleton<ContestGameData>.instance.CurrentTasteCatchKey);
			}

			if (!prevCostumes.IsNullOrEmpty ()) {
				for (int i = 0; i < prevCostumes.Count; ++i) {
					var item = GameData.Items.GetItemByItemId (prevCostumes [i]);
					// Unowned ids (null item) and design items are skipped.
					if (item != null && !item.IsDesign()) {
						bool alreadySet = AlreadySetCostume (item, curAvatarCostume);

						if (alreadySet) {
							select_index = items.Count;

							if (dyeModeBtn != null) {
								bool canDye = item.CanDye ();
								dyeModeBtn.interactable = (canDye);

								if ( canDye )
									RefreshDyeTargetIcon (item);
							}

							hasHaving = true;
						}

						items_organized.Add (new MyBagListItemContextBase.DataPrototype () {
							item = item,
							isSelect = alreadySet,
						});
					} 
				}

				foreach (var viewdata in items_organized)
					items.Add (viewdata);

				var dyetype = DyeType.costume;
				if ( hasHaving ) {
					var viewdata = (MyBagListItemContextBase.DataPrototype)items [select_index];
					if (viewdata.item != null) {
						dyetype = viewdata.item.GetCostumePrototype ().dyeType;
					} else if (!viewdata.costumeId.IsNullOrEmpty ()) {
						dyetype = Def.costumeDefinition.costumes [viewdata.costumeId].dyeType;
					}	
				} else {
					dyeModeBtn.interactable = false;
				}
			}
		
		} else {

			// The dye button is disabled first; only a worn, dyeable item in this category
			// re-enables it.
			dyeModeBtn.interactable = false;

			foreach (var data in stockList) {
				var item = (CItem)data;
				// stockList yields only items whose itemId has a costume definition, so this
				// lookup has a key.
				var costumeDef = Def.costumeDefinition.costumes [item.itemId];
				if ( costumeDef.IsEnsureCategory (selectedCategory) ) {

					// A null searchOption lets every item of the category through.
					if ( searchOption == null || searchOption.IsSatisfiedOption( item.itemId ) ) {
						bool alreadySet = AlreadySetCostume (item, curAvatarCostume);

						if (alreadySet) {
							select_index = items.Count;

							if (dyeModeBtn != null) {
								bool canDye = item.CanDye ();
								dyeModeBtn.interactable = (canDye);

								if ( canDye )
									RefreshDyeTargetIcon (item);
							}
						}

						items_organized.Add (new MyBagListItemContextBase.DataPrototype () {
							item = item,
							isSelect = alreadySet,
						});
					}
				}
			}

			if ( searchOption != null ) {
				// A notice appears when the search filter leaves no items.
				if ( items_organized.IsNullOrEmpty() ) {
					OverlayIconManager.Instance.ShowSimpleNotice( ST.Get("emptySatisfiedSearchOption") );
				}
			}

			// select_index is recomputed after sorting because positions change. If several
			// entries are worn, the last one in sorted order wins.
			var sortable = new List<MyBagListItemContextBase.DataPrototype>( items_organized );
			sortable.Sort( new CostumeCompare() );

			for (int i = 0; i < sortable.Count; ++i) {
				if (sortable[i].isSelect) {
					select_index = i;
				}

				items.Add( sortable[i] );
			}

			// An empty list returns before any centering.
			if ( items.Count == 0 )
				return;
		}
			
		// The list is centered on the selection only when it has three or more items.
		if (resetPos && items.Count > 2)
			itemsGrid.SetCenterItemByIndex(select_index);

	}

	/// <summary>
	/// Wears the clicked item, saves, updates the dye target and button, and clears the item's new
	/// flag. An unowned hope or recommend entry opens the acquisition dialog instead.
	/// </summary>
	public override void OnClickStockItem(int index) {

		var viewdata = (MyBagListItemContextBase.DataPrototype)items[index];
		var avatar = _singleAvatarContext.GetAvatar();

		if (selectedCategory == "hope" || selectedCategory == "recommend") {
			if (viewdata.item == null) {
				UI.Appear<ItemAcquisitionPathDialog>(
					(p) => p.Init (viewdata.costumeId, GA.PathIntoShop.WorldTour, 0));
				itemsGrid.SetCenterItemByIndex(index, 0.01f);
				return;
			}
		}

		var item = viewdata.item;
		var costumeDef = Def.costumeDefinition.costumes [item.itemId];

		avatar.SetCostume(item.itemId, item.GetCostumeInfo(), false);
		// For "ft" costumes, the category change animation runs once the async apply has finished.
		Util.RunIfAsyncRequestDone (this, avatar.Apply (), (b) => {
			if(costumeDef.type == "ft"){
				DoCategoryChangeAnim();
			}
		});

		DressSave();
		gameDataProvider.Costumes = avatar.GetCostumeList(); 
		PlayWearingEffectSound(costumeDef.type);

		if ( item.CanDye() )
			RefreshDyeTargetIcon( item );

		if ( dyeModeBtn != null )
			dyeModeBtn.interactable = ( item.CanDye() );

		// Clearing the new flag is followed by RefreshCategory so the tab's new mark updates.
		if (GameData.Items.IsNewCostumeId(item.itemId)) {
			GameData.Items.RemoveNewCostumeId(item.itemId);
			RefreshCategory ();
		}

		// In ordinary categories only the clicked entry stays selected. In hope, recommend and
		// prev, earlier selections stay marked.
		if ( selectedCategory != "hope" && selectedCategory != "recommend" && selectedCategory != "prev" ) {
			for (int i = 0; i < items.Count; ++i) {
				var item_ = (MyBagListItemContextBase.DataPrototype)items[i];
				if (item_.isSelect) {
					item_.isSelect = false;
					items[i] = item_;
				}
			}
		}

		if ((selectedCategory != "hope" && selectedCategory != "recommend") || viewdata.item != null) {
			var item_ = (MyBagListItemContextBase.DataPrototype)items[index];
			item_.isSelect = true;
			items[index] = item_;
		}

		itemsGrid.SetCenterItemByIndex(index, 0.01f);
	}

	/// <summary>
	/// Removes the costume, saves, replaces the entry with an unselected copy for the same item,
	/// and disables the dye button.
	/// </summary>
	public override void OnClickUndress(int index) {
		var viewdata = (MyBagListItemContextBase.DataPrototype)items[index];
		var item = viewdata.item;

		var avatar = _singleAvatarContext.GetAvatar();
		avatar.RemoveCostume(item.GetCostumeInfo());
		Util.RunIfAsyncRequestDone (this, avatar.Apply (), (b) => {
			if(item.GetCostumePrototype ().type == "ft"){
				DoCategoryChangeAnim();
			}
		});
			
		DressSave();
		gameDataProvider.Costumes = avatar.GetCostumeList(); 

		items[index] = new MyBagListItemContextBase.DataPrototype(){
			item = viewdata.item,
			isSelect = false
		};

		if (dyeModeBtn != null)
			dyeModeBtn.interactable = (false);
	}

	/// <summary>
	/// Only an item with a setId opens the set dialog. On confirm, the avatar is reset except for
	/// face and skin color, and each set item is worn unless its type is a reserved category.
	/// </summary>
	public override void OnClickAllSetWear(int index) {
		var viewdata = (MyBagListItemContextBase.DataPrototype)items[index];
		var item = viewdata.item;

		var setId = item.GetCostumePrototype().setId;
		if (setId.IsNullOrEmpty())
			return;

		UI.Appear<AllSetWearDialog>((p) => p.Init(setId, (allSetItems) => {

			var avatar = _singleAvatarContext.GetAvatar();
			avatar.ResetCostumeKeepFaceAndSkinColor();
			for (int i = 0; i < allSetItems.Count; ++i) {
				CostumeInfo cInfo = allSetItems[i].GetCostumeInfo();
				if(MybagCategoryLocker.IsReservedCategory(cInfo.type))
					continue;
				avatar.SetCostume(allSetItems[i].itemId, cInfo, false);
			}
			avatar.Apply(); 
			DressSave();

			gameDataProvider.Costumes = avatar.GetCostumeList(); 
				
			SoundManager.PlayOneShot("WearingClothes");

			RefreshItemList();
		}));		
	}


	/// <summary>
	/// Overrides the base with no action.
	/// </summary>
	protected override void UpdateSelectedDressList() {

	}
	#endregion

	/// <summary>
	/// Checks by itemId only; every value in the map is true.
	/// </summary>
	bool AlreadySetCostume(CItem item, Dictionary<string, bool> curAvatarCostumeMap) {
		return curAvatarCostumeMap.ContainsKey(item.itemId);
	}

	/// <summary>
	/// Keys are the di of each worn costume; a repeated di just sets the same key again.
	/// </summary>
	Dictionary<string, bool> GetCurAvatarCostumeMap() {

		List<CostumeInfo> avatarCostumeList = _singleAvatarContext.GetAvatar().GetCostumeList();

		var avatarCostumeMap = new Dictionary<string, bool>();
		foreach (var item in avatarCostumeList)
		{
			avatarCostumeMap[item.di] = true;
		}
		return avatarCostumeMap;
	}

	/// <summary>
	/// Returns the avatar's default palette for slot pi of the original dye target. For each part
	/// in order it tries the costume's own part type, then Skin, Face and Body, and returns null if
	/// none match. Because it reads dyeTargetItemOrg, it depends on dye mode having started.
	/// </summary>
	string GetDefaultPaletteName(int pi) {

		var avatar = _singleAvatarContext.GetAvatar ();

		CostumePrototype costumeProto = dyeTargetItemOrg.GetCostumePrototype ();

		for (int j = 0; j < costumeProto.part.Count; ++j) {
			string name = avatar.GetDefaultPalette ((costumeProto.IsFaceCostume () ? PartType.Face : PartType.Body), costumeProto.part [j].ToString (), pi);

			if ( name == null )
				name = avatar.GetDefaultPalette (PartType.Skin, costumeProto.part [j].ToString (), pi);
			if ( name == null )
				name = avatar.GetDefaultPalette (PartType.Face, costumeProto.part [j].ToString (), pi);
			if ( name == null )
				name = avatar.GetDefaultPalette (PartType.Body, costumeProto.part [j].ToString (), pi);
			
			if ( name != null )
				return name;
		}

		return null;
	}

	private UIGridEx itemsDyeGrid;
	private UIGridEx itemsDyeNeedGrid;

	/// <summary>
	/// Rebuilds the color choices for the selected slot tab. First comes the default palette if
	/// there is one, with an empty colorName, then newly acquired dyes, then basic or owned non-new
	/// colors that have a valid palette for this dyeType. An entry is selected when its palette
	/// equals the tab's chosen one.
	/// </summary>
	private void RefreshDyeItemList() {
		items_dye.Clear ();

		var needInfo = (DyeNeedListItemContext.DataPrototype)items_dyeNeed [selectedDyeNeedTabIdx];
		var dyeProto = Def.costumeDefinition.costumes [dyeTargetItemClone.itemId];
		var dyeType = dyeProto.dyeType;

		var palettename = GetDefaultPaletteName ( needInfo.slotId );
		DyePalettePrototype paletteproto = new DyePalettePrototype();
		paletteproto.p = palettename;
		paletteproto.l = 0;

		if (palettename != null) {
			bool isSelected = needInfo.setDyePaletteName == palettename;

			items_dye.Add (new DyeListItemContext.DataPrototype () {
				colorName = string.Empty,
				paletteInfo = paletteproto,
				dyeType = dyeType,
				isLocked = false,
				isSelected = isSelected
			});
		}

		for (int i = 0; i < GameData.Character.newDyeIds.Count; ++i) {
			var newcolorId = GameData.Character.newDyeIds [i];
			// Each color supplies one palette per dyeType; colors with no palette for this type
			// are skipped.
			var palettes = Def.colorDefinition.colors[newcolorId].GetDyePaletteInfoByDyeType( dyeType );

			var newpaletteName = palettes.p;
			if ( newpaletteName == null )
				continue;

			bool isSelected = needInfo.setDyePaletteName == newpaletteName;
			items_dye.Add (new DyeListItemContext.DataPrototype () {
				colorName = GameData.Character.newDyeIds [i],
				paletteInfo = palettes,
				dyeType = dyeType,
				isLocked = false,
				isSelected = isSelected
			});
		}

		var owneds = new List<DyeListItemContext.DataPrototype>();
		var notOwneds = new List<DyeListItemContext.DataPrototype>();

		bool haveCurrent = true;
		int currentIdx = 0;
		foreach (var data in Def.colorDefinition.colors) {
			if(data.Value.basic || (GameData.Character.dyes.Contains(data.Key) && !GameData.Character.newDyeIds.Contains(data.Key) ) ) 
			{
				var palettes = data.Value.GetDyePaletteInfoByDyeType( dyeType );
				var paletteName = palettes.p;
				// Skips a palette equal to items_dye[0], which is the default entry when one
				// exists and otherwise the first new dye.
				if ( paletteName.IsNullOrEmpty() 
				    || ( items_dye.Count > 0 && paletteName == ((DyeListItemContext.DataPrototype)items_dye[0]).paletteInfo.p) )
					continue;

				if ( ! palettes.isValid ) {
					continue;
				}

				bool isSelected = needInfo.setDyePaletteName == paletteName;
			    owneds.Add(new DyeListItemContext.DataPrototype() {
					colorName = data.Key,
					paletteInfo = palettes,
					dyeType = dyeType,
					isLocked = false,
					isSelected = isSelected
				});

				if ( isSelected ) {
					// currentIdx is a position within owneds and is passed to the grid as it is.
					currentIdx = owneds.Count - 1;
					haveCurrent = true;
				}
			} 
		}
		items_dye.AddRange(owneds);
		items_dye.AddRange(notOwneds);

		// select current index
		itemsDyeGrid.SetCenterItemByIndex(currentIdx, 0.01f);
	}

	/// <summary>
	/// Previews a color on the selected slot. It writes the palette into the matching worn
	/// costume's p list, padding with nulls when the slot lies beyond the list, applies the avatar,
	/// then records the palette on the clone and on the tab.
	/// </summary>
	private void OnClickDyeItem(int index) {
		
		var data = (DyeListItemContext.DataPrototype)items_dye [index];
		
		var needInfo = (DyeNeedListItemContext.DataPrototype)items_dyeNeed [selectedDyeNeedTabIdx];

		var palettename = data.paletteInfo.p;
		GameData.Character.RemoveNewDyeList(data.colorName);

		var avatar = _singleAvatarContext.GetAvatar();
		List<CostumeInfo> list = avatar.GetCostumeList();
		CostumeInfo costumeInfo = dyeTargetItemClone.GetCostumeInfo();
		for (int i = 0; i < list.Count; i++)
		{
			if (costumeInfo.SameCostumesById(list[i]))
			{
				if ( list[i].p.Count > needInfo.slotId )
					list[i].p[needInfo.slotId] = palettename;
				else {
					// For example, if p has 2 entries and slotId is 4, padCount is 2: nulls go at
					// indexes 2 and 3, and the palette lands at index 4.
					int padCount = needInfo.slotId - list[i].p.Count;
					for ( int j=0; j < padCount; ++j )
						list[i].p.Add(null);
					list[i].p.Add( palettename );
				}
				// Relies on GetCostumeNameList being in the same order as GetCostumeList.
				avatar.SetCostume(avatar.GetCostumeNameList()[i], list[i], false);
				break;
			}
		}	
		avatar.Apply();


		if ( dyeTargetItemClone.palettes == null )
			dyeTargetItemClone.palettes = new Dictionary<string, string>();
		dyeTargetItemClone.palettes[needInfo.slotId.ToString()] = palettename;

		needInfo.setDyePaletteName = palettename;
		items_dyeNeed[selectedDyeNeedTabIdx] = needInfo;

		for (int i = 0; i < items_dyeNeed.Count; ++i) {
			items_dyeNeed [i] = (DyeNeedListItemContext.DataPrototype)items_dyeNeed [i];
		}

		// Only the clicked color stays selected.
		for (int i = 0; i < items_dye.Count; ++i) {
			var dyedata = (DyeListItemContext.DataPrototype)items_dye[i];

			items_dye[i] = new DyeListItemContext.DataPrototype() {
				colorName = dyedata.colorName,
				paletteInfo = dyedata.paletteInfo,
				dyeType = dyedata.dyeType,
				isLocked = dyedata.isLocked,
				isSelected = i == index
			};
		}
			
		// select current index
		itemsDyeGrid.SetCenterItemByIndex(index, 0.01f);

		_iconDyeTargetItem.Init(dyeTargetItemClone.itemId, dyeTargetItemClone.GetCostumeInfo ());
	}

	/// <summary>
	/// Reverts one slot. If the original item saved a palette for it, that palette goes back onto
	/// the avatar and the clone; otherwise the default palette is worn and the clone's entry is
	/// removed. A tab with no chosen palette returns early, and afterwards the tab's chosen palette
	/// is set to the default name.
	/// </summary>
	void CancelDyeItemByNeedTabIndex(int index) {
		var needInfo = (DyeNeedListItemContext.DataPrototype)items_dyeNeed [index];
		if (needInfo.setDyePaletteName.IsNullOrEmpty() )
			return;

		int slotId = needInfo.slotId;
		var avatar = _singleAvatarContext.GetAvatar();
		List<CostumeInfo> list = avatar.GetCostumeList();
		for (int i = 0; i < list.Count; i++) {
			if (dyeTargetItemClone.GetCostumeInfo ().SameCostumesById(list[i])) {
				if ( ! dyeTargetItemOrg.palettes.IsNullOrEmpty () && dyeTargetItemOrg.palettes.ContainsKey( slotId.ToString() ) ) {
					var changedPalettename = dyeTargetItemOrg.palettes[ slotId.ToString() ];
					list[i].p[needInfo.slotId] = changedPalettename;
					avatar.SetCostume(avatar.GetCostumeNameList()[i], list[i], false);
					dyeTargetItemClone.palettes[needInfo.slotId.ToString()] = changedPalettename;
				}
				else
				{
					list[i].p[needInfo.slotId] = GetDefaultPaletteName( needInfo.slotId );
					avatar.SetCostume(avatar.GetCostumeNameList()[i], list[i], false);

					if ( dyeTargetItemClone.palettes != null )
						dyeTargetItemClone.palettes.Remove( slotId.ToString() );
				}
				break;
			}
		}
		avatar.Apply();

		needInfo.setDyePaletteName = GetDefaultPaletteName( slotId );
		items_dyeNeed[index] = needInfo;

		for (int i = 0; i < items_dyeNeed.Count; ++i) {
			items_dyeNeed [i] = (DyeNeedListItemContext.DataPrototype)items_dyeNeed [i];
		}

		_iconDyeTargetItem.Init(dyeTargetItemClone.itemId, dyeTargetItemClone.GetCostumeInfo ());
	}

	/// <summary>
	/// Deselecting a color reverts the current slot and selects entry 0, which is the default color
	/// when one exists.
	/// </summary>
	private void OnUnselectDyeItem(int index) {

		CancelDyeItemByNeedTabIndex (selectedDyeNeedTabIdx);

		var data = (DyeListItemContext.DataPrototype)items_dye[index];
		data.isSelected = false;
		items_dye[index] = data;

		// select `normal` dye color 
		var firstColor = (DyeListItemContext.DataPrototype)items_dye[0];
		firstColor.isSelected = true;
		items_dye[0] = firstColor;

		// select current index
		itemsDyeGrid.SetCenterItemByIndex(0, 0.01f);
	}

	/// <summary>
	/// Moves the selected flag from the old tab to the clicked one, updates selectedDyeNeedTabIdx,
	/// then rebuilds the colors for the new slot.
	/// </summary>
	private void OnClickDyeNeedTab(int index) {
		var show = (DyeNeedListItemContext.DataPrototype)items_dyeNeed [selectedDyeNeedTabIdx];
		show.selected = false;
		items_dyeNeed[selectedDyeNeedTabIdx] = show;

		show = (DyeNeedListItemContext.DataPrototype)items_dyeNeed [index];
		show.selected = true;
		items_dyeNeed[index] = show;
		selectedDyeNeedTabIdx = index;

		// select current index
		itemsDyeNeedGrid.SetCenterItemByIndex (index, 0.01f);

		RefreshDyeItemList ();
	}

	public override void SetAvatarVisible(bool isVisible)
	{
		_singleAvatarContext.SetAllAvatarVisible(isVisible);
	}

	/// <summary>
	/// Picks the shop entry path from the concrete panel type. The first matching type wins, and
	/// any other panel uses MyBag.
	/// </summary>
	public void OnClickShop()
	{
		GA.PathIntoShop path = GA.PathIntoShop.None;

		if (	this is ContestMyBagPanel) {
			path = GA.PathIntoShop.Contest;
		} else if (	this is FashionShowMyBagPanel ) {
			path = GA.PathIntoShop.WorldTour;
		} else if (	this is AuditionMyBagPanel ) {
			path = GA.PathIntoShop.Audtion;
		} else if( this is CoupleFashionShowEventMyBagPanel ) {
			// Cf.GA 옷입기에서 상점이용 이벤트로그기록 내용추가..(Contest용 기본값 보내져서) 기본값 설정..
			path = GA.PathIntoShop.None;
		} else {
			path = GA.PathIntoShop.MyBag;
		}

		UI.Appear<DesignShopPanel>((p) => p.Init(ShopType.nmShop, path));
	}

	public void OnClickMaterialBag() {
		UI.Appear<MaterialBagPanel>();
	}

	/// <summary>
	/// Clicks the tab whose category equals the item's costume type. It then clicks the list entry
	/// whose item compares equal to the given item with ==, so the item has to be in the list
	/// rebuilt for that tab.
	/// </summary>
	public void SetFocusByItem(CItem item) {

		for (int i = 0; i < items_category.Count; ++i) {
			if ( ((CategoryListItemContext.DataPrototype)items_category[i] ).category == item.GetCostumePrototype().type ) {
				OnClickCategory( i, false );
				break;
			}				
		}

		for (int i = 0; i < items.Count; ++i) {
			if ( ((MyBagListItemContextBase.DataPrototype)items[i] ).item == item ) {
				OnClickStockItem( i );
				break;
			}				
		}
	}

	/// <summary>
	/// The base version throws; subclasses provide the tutorial dummy load.
	/// </summary>
	public virtual IEnumerator LoadDummyMyBag() {
		throw new NotImplementedException("You should override this method before to be called.");
	}

	/// <summary>
	/// Switches to VolatilityMode with a dummy provider built from the tutorial stage definition,
	/// dresses the avatar in its costumes keyed by di, and rebuilds the lists. It then yields each
	/// frame until the avatar apply finishes.
	/// </summary>
	public IEnumerator ApplyDummyMyBag(CTutorialDefinition.StageInitDressPrototype stageInitDef) {
		
		VolatilityMode = true;

		DummyGameDataProvider dummyGameDataProvider = new DummyGameDataProvider();
		dummyGameDataProvider.Make( stageInitDef );
		gameDataProvider = dummyGameDataProvider;

		LayeredAvatar avatar = _singleAvatarContext.GetAvatar();
		avatar.ResetCostume();

		foreach ( var cInfo in gameDataProvider.Costumes ) {
			avatar.SetCostume( cInfo.di, cInfo, false );
		}

		var ar = avatar.Apply();

		RefreshCategory();
		RefreshItemList();

		while (!ar.isDone) {
			yield return 0;
		}
	}

	/// <summary>
	/// Captures the avatar icon and closes the panel when the capture is done.
	/// </summary>
	public void OnClickIconCapture() {
		GameData.AvatarIconManager.CaptureAvatarIcon (
			_singleAvatarContext.GetAvatar (),
			() => UI.Disappear (this)
		);
	}

	#region SNS SHARE UI
	/// <summary>
	/// _snsShareRect marks the screen area captured for sharing.
	/// </summary>
	[SerializeField] RectTransform _snsShareRect = null;
	[SerializeField] GameObject _snsShareRewardObj = null;
	[SerializeField] Text _snsShareRewardCnt = null;
	[SerializeField] PrefabLoader _snsShareCurrencyLoader = null;


	/// <summary>
	/// Shows the reward badge only when a share reward can be claimed, filling in its amount and
	/// currency icon. The currency is parsed from the reward type's name, so that name has to match
	/// a Currency member.
	/// </summary>
	void RefreshSNSShareUI() {

		bool reward = GameData.Account.IsKakaoShareRewardGettable();

		_snsShareRewardObj.SetActive(reward);

		if (reward) {
			var item = Def.rewardDefinition.getCurrentRewardByKakaoShare().reward;
			_snsShareRewardCnt.text = item.GetAmount().ToString();

			_snsShareCurrencyLoader.EnsureLoad();
			_snsShareCurrencyLoader.GetObject<UICurrencyIcon>().currency = (Currency) Enum.Parse(typeof(Currency), item.type.ToString());
		}
	}

	/// <summary>
	/// Takes a screenshot and opens the share confirm panel. When that panel closes, the status bar
	/// is shown and the reward badge refreshed.
	/// </summary>
	public void OnClickShareSNS() {
		StartCoroutine (TakeSreenShot((tex) => {
			UI.Appear<SnSShareConfirmPanel>((p) => 
				p.Init( 
					tex, 
					"kakaoMsgForMyBag", 
					SNSShareDialog.ShareReason.MyBag, 
					null,
					false
					),
				(p) => {
					UI.ShowStatusBar();			
					RefreshSNSShareUI();
				}
				);
		}));
	}

	/// <summary>
	/// Frames the avatar for capture: blinking stops, it is scaled to 0.88 and raised by 0.15, and
	/// active children with a CanvasGroup are hidden except the show-UI button. After
	/// WaitForEndOfFrame it reads the pixels inside _snsShareRect, restores the scene, passes the
	/// texture to onFinish, and one frame later lowers the camera rotation threshold.
	/// </summary>
	public IEnumerator TakeSreenShot(Action<Texture2D> onFinish = null) {

		SoundManager.PlayOneShot("CameraShutter");

		_singleAvatarContext.GetAvatar().EyeBlink = false;
		_singleAvatarContext.GetAvatar().transform.localScale = Vector3.one * 0.88f;
		_singleAvatarContext.GetAvatar().transform.localPosition = new Vector3(0, 0.15f, 0);
		_shopPreviewAvatarRectScript.lockZoomCam = true;
		var hidedUIs = new List<CanvasGroup>();
		for (int i = 0; i < transform.childCount; ++i) {
			var child = transform.GetChild(i);
			if (child.gameObject == _showUIBtn)
				continue;
			if (!child.gameObject.activeInHierarchy)
				continue;
			var cg = child.GetComponent<CanvasGroup>();
			if (cg != null) {
				hidedUIs.Add(cg);
				cg.alpha = 0f;
			}
		}
		OverlayIconManager.Instance.HideMissionComplete();

		// Saved so the offset can be restored after the capture.
		float prevOffsetH = targetCamera.targetHOffset;
		// Raised for the capture, then set to 1 one frame after the restore.
		targetCamera.rotationSpeedInThreshold = 1000;
		targetCamera.targetHOffset = 0;

		PanelContext._bg.transform.localPosition = Vector3.zero;

		var oldBGPos = PanelContext._bg.transform.Find("BG").localPosition;
		PanelContext._bg.transform.Find("BG").localPosition = Vector3.zero;

		PanelContext._bg.transform.localScale = Vector3.one * 0.88f;

		var gloablEffectManager = UI.instance.GetComponentInChildren<GlobalEffectManager>().gameObject;
		gloablEffectManager.SetActive(false);

		// ReadPixels reads the rendered frame, so the capture waits until rendering ends.
		yield return new WaitForEndOfFrame();

		Camera camera = Camera.main;

		Vector3[] corners = new Vector3[4];
		(_snsShareRect.transform as RectTransform)
			.GetWorldCorners( corners );

		var leftBottomScreenPos 	= (Vector3)RectTransformUtility.WorldToScreenPoint( camera, corners[0] );
		var rightTopScreenPos 		= (Vector3)RectTransformUtility.WorldToScreenPoint( camera, corners[2] );

		// Size in screen pixels from the bottom-left and top-right corners, truncated to int. For
		// example, corners at (100,200) and (500,900) give 400 by 700.
		int width = (int)(rightTopScreenPos.x - leftBottomScreenPos.x);
		int height = (int)(rightTopScreenPos.y - leftBottomScreenPos.y);

		var tex = new Texture2D(width, height);
		tex.ReadPixels(
			new  Rect(leftBottomScreenPos.x, leftBottomScreenPos.y, width, height), 
			0,0
		);
		tex.Apply();

		_singleAvatarContext.GetAvatar().EyeBlink = true;
		_singleAvatarContext.GetAvatar().transform.localScale = Vector3.one;
		_singleAvatarContext.GetAvatar().transform.localPosition = Vector3.zero;
		_shopPreviewAvatarRectScript.lockZoomCam = false;

		for (int i = 0; i < hidedUIs.Count; ++i) {
			hidedUIs[i].alpha = 1f;
		}
		targetCamera.targetHOffset = prevOffsetH;

		// The background goes back to the full-screen offset rather than to a saved position.
		PanelContext._bg.transform.localPosition = new Vector3( -fullscreenBgOffset, 0f, 0f );
		PanelContext._bg.transform.Find("BG").localPosition = oldBGPos;
		PanelContext._bg.transform.localScale = Vector3.one;

		gloablEffectManager.SetActive(true);

		onFinish.CallIfNotNull(tex);

		yield return new WaitForEndOfFrame();
		targetCamera.rotationSpeedInThreshold = 1;
	}

	#endregion

	/// <summary>
	/// Checks that the avatar wears ub, lb, hr and ft; an lbub costume counts for both ub and lb.
	/// At the first missing part it optionally shows a message whose OK button refreshes to that
	/// part's category, then returns false.
	/// </summary>
	public bool EnsureRequiredPartForFashionShow(bool showErrorMsg = true) {
		
		List<string> requiredParts = new List<string>{"ub", "lb", "hr", "ft"};

		for (int i = 0; i < requiredParts.Count; ++i) {
			var part = requiredParts [i];

			bool success = false;

			// The costume list is read again for each required part.
			var avatar = Avatar.GetCostumeList ();
			for (int j = 0; j < avatar.Count; ++j) {
				if (avatar [j].type == part) {
					success = true;
					break;
				}

				if (part == "ub" || part == "lb") {
					if (avatar [j].type == "lbub") {
						success = true;
						break;
					}
				}
			}
			if (!success) {
				if (showErrorMsg) {
					UI.ShowMessageBox (ST.Get ("titleNoExistRequiredPart"),
						string.Format (ST.Get ("formatNoExistRequiredPart"), ST.GetPartName (part)),
						ST.Get ("buttonOK"), () => { RefreshUI(part, force:true); }
					);
				}
				return false;
			}
		}

		return true;
	}
}
