/*
 * Runs an event-token shop inside the dress room. Init builds eventStockMap from the event's
 * reward list, keyed by costume id, fills the header with the event name, token balance and token
 * icon, and then hands an avatar to the base panel. Tapping a stock item dresses the avatar
 * through the base class and marks only that row as selected; UpdateForItemPurchase then shows
 * that item's icon, its token cost and how many costumes are selected. A purchase goes through
 * CartPanel and an EventItemPurchase packet, and OnSuccessPurchase then drops the bought items
 * from selectedDressList and saves the dressed costumes. _avatarDressSaver is bound on appear and
 * is saved or finished when the panel is covered, left with a confirmed selection, or disappears.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class EventShopPanel : DressRoomPanelBase
{
    [SerializeField]
    private Text _labelShopMoney;

    [SerializeField]
    public Button _purchaseButton;

    [SerializeField] private UIItemIconBase _makingItemIconBase;

    [SerializeField]
    private Text _labelShopKind;

    [SerializeField]
    public Text _itemMakeCost;

    [SerializeField]
    private GameObject _selectedItemCnt;

    [SerializeField]
    private RawImage _tokenIcon;
    [SerializeField]
    private RawImage _tokenIconCost;

    /// <summary>
    /// Item currently shown in the purchase area; when it is non-null, CheckUnPurchaseItem asks for
    /// confirmation and OnDisappearStart stores the pending dress.
    /// </summary>
    private EventStockPrototype selectedProto;
    /// <summary>
    /// Id paired with selectedProto, which RefreshUI uses to redraw the same selection.
    /// </summary>
    private string selectedStockId;
    private CEventInfo.CEventInfoBase eventInfo;
    private List<CEventDefinition.EventRewardPrototype> eventRewards;
    private string tokenIconName;


    /// <summary>
    /// Costume id per costume type, recorded from the avatar on appear and cleared whenever an
    /// avatar is initialised.
    /// </summary>
    private Dictionary<string, string> initialDressByPart = new Dictionary<string, string>();
    private AvatarDressSaver _avatarDressSaver = new AvatarDressSaver();

    /// <summary>
    /// Set to true whenever the inventory changes, the panel is uncovered or it starts to
    /// disappear.
    /// </summary>
    private bool needToUpdate = true;

    /// <summary>
    /// Event stock keyed by costume id, the single source for rows, prices and the cart; code
    /// elsewhere indexes it directly, so an id that is not in it throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, EventStockPrototype> eventStockMap = new Dictionary<string, EventStockPrototype>();

    public override bool IsLogicalSubPanel()
    {
        return true;
    }

    /// <summary>
    /// Builds a new adapter list from eventStockMap on every read, in the dictionary's enumeration
    /// order.
    /// </summary>
    public override List<StockListItemAdapter> stockList
    {
        get
        {
            List<StockListItemAdapter> re = new List<StockListItemAdapter>();
            foreach (var p in eventStockMap)
            {
                re.Add(new StockBasePrototypeAdapter(p.Key, p.Value));
            }
            return re;
        }
    }
    /// <summary>
    /// The event shop has no categories, matching the empty RefreshCategory and OnClickCategory.
    /// </summary>
    public override List<CategoryListItemAdapter> categoryList
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// Must run before the panel is used: it replaces the stock map and header, then chains into
    /// Init(LayeredAvatar); Dictionary.Add throws if two rewards share a costume id, as does the
    /// costume lookup for an undefined costume.
    /// </summary>
    public void Init(List<CEventDefinition.EventRewardPrototype> eventRewards, CEventInfo.CEventInfoBase eventInfo, string tokenIconName)
    {
        this.eventRewards = eventRewards;
        this.eventInfo = eventInfo;
        this.tokenIconName = tokenIconName;
        eventStockMap.Clear();
        // Each reward becomes one prototype whose gender is the string form of the costume
        // definition's gender, which OnClickStockItem compares with the player's gender.
        for(int i = 0; i< eventRewards.Count; i++)
        {
            eventStockMap.Add(eventRewards[i].costumeId, new EventStockPrototype() { icon = eventRewards[i].costumeId, cost = eventRewards[i].cost, tokenIconName = tokenIconName, gender = Def.costumeDefinition.costumes[eventRewards[i].costumeId].gender.ToString() });
        }
        _labelShopKind.text = ST.GetEventST(eventInfo.eventId);
        // The balance uses the localised digit-grouping format; OnSuccessPurchase redraws it the
        // same way after a purchase.
        _labelShopMoney.text = string.Format(ST.Get("format_digitGrouping"), eventInfo.cnt);
        RawImage rawImage = _tokenIcon;
        // The same texture is shown beside the balance and beside the item cost.
        var iconTex = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, tokenIconName);
        _tokenIconCost.texture = iconTex;
        rawImage.texture = iconTex;
        // The purchase button stays disabled until an item is selected.
        ShowPurchaseBtn(false, false);
        // Dresses a game avatar that shares the main avatar's costumes.
        Init(AvatarManager.GetGameAvatarButSameCostumeMainAvatar());
    }

    /// <summary>
    /// Resets the recorded dress and the purchase area; if selectedDressList still holds entries,
    /// UpdateForItemPurchase(null) shows the last of them instead of clearing the area.
    /// </summary>
    public override void Init(LayeredAvatar avatar)
    {
        base.Init(avatar);
        initialDressByPart.Clear();
        UpdateForItemPurchase(null, false);
    }

    /// <summary>
    /// Keyed by costume type, so a later costume of the same type overwrites an earlier one.
    /// </summary>
    private void GatherInitialDress()
    {
        var costumes = Avatar.GetCostumeList();
        var i = 0;
        try
        {
            for( ; i < costumes.Count ; i++)
            {
                initialDressByPart[costumes[i].type] = costumes[i].di;
            }
        }
        catch(Exception e)
        {
            throw e;
        }
    }

    /// <summary>
    /// With the UI hidden and no action, back only restores the UI; otherwise it first confirms
    /// dropping unbought selections. Both paths return true, so the press counts as handled here.
    /// </summary>
    public override bool OnHardwareBack(Action action = null)
    {
        if (action == null && isHideUI)
        {
            OnClickShowUI();
        }
        else
        {
            CheckUnPurchaseItem(() =>
                base.OnHardwareBack(action));
        }

        return true;
    }

    protected override void OnHideByCover()
    {
        base.OnHideByCover();
        //만약 옷을 입히던게 있으면 적용 시킨다
        _avatarDressSaver.Save();
    }

    /// <summary>
    /// Runs next at once when nothing is selected. Otherwise next runs only after the user
    /// confirms, because the cancel delegate is empty; on confirm, input stays blocked until the
    /// dress save finishes, and selection state is then rebuilt from what the avatar wears.
    /// </summary>
    private void CheckUnPurchaseItem(Action next)
    {
        if(selectedProto != null)
        {
            UI.ShowMessageBoxST("ConfirmUnPurchaseItemDelete", delegate () {
                UI.BlockInput();
                StartCoroutine(Util.RunIfAsyncRequestDoneCorutine(_avatarDressSaver.Save(), delegate (bool b) {

                    // Pruning selectedDressList first means the deselect and the purchase-area
                    // refresh below see only costumes that are still worn.
                    UpdateSelectedDressList();
                    UnSelectAllItems();
                    UpdateForItemPurchase(null, false);

                    UI.UnblockInput();
                    next();
                }
                ));

            }, true, delegate () { }, null, false);
        }
        else
        {
            next();
        }
    }

    /// <summary>
    /// Stores the pending dress without applying it when a selection exists, then finishes the
    /// saver; InitLazyLoadOnAppear binds it again on the next appearance.
    /// </summary>
    protected override void OnDisappearStart()
    {
        base.OnDisappearStart();
        //만약 옷을 입히던게 있으면 적용 시킨다
        if (selectedProto != null)
        {
            _avatarDressSaver.SaveNotApply();
        }
        _avatarDressSaver.Fini();
        needToUpdate = true;
    }

    /// <summary>
    /// Removes all avatars and clears the rows before switching back to lobby music.
    /// </summary>
    protected override void OnDisappearFinish()
    {
        TutorialManager.Instance.OnPanelEventFired(this, PanelEventType.DisappearFinish);

        _singleAvatarContext.RemoveAvatarAll();
        items.Clear();
        SoundManager.ChageLobbyBgm();
    }

    protected override void OnUncoverStart(bool fromOpaqueFullScreen)
    {
        TutorialManager.Instance.OnPanelEventFired(this, PanelEventType.UncoverStart);
        needToUpdate = true;
    }

    /// <summary>
    /// Records the initial dress and binds the saver to Avatar before the base lazy load runs.
    /// </summary>
    protected override IEnumerator InitLazyLoadOnAppear()
    {
        GatherInitialDress();
        _avatarDressSaver.Init(Avatar);
        return base.InitLazyLoadOnAppear();
    }

    protected override void OnChangeItemInventory()
    {
        needToUpdate = true;
    }

    /// <summary>
    /// An adapter qualifies only if it has not expired, its id is in both the stock and the costume
    /// definitions, and its gender matches.
    /// </summary>
    private bool IsDisplayable(StockListItemAdapter adapter)
    {
        return !adapter.IsExpired() &&
            Def.stockDefinition.mStockList.ContainsKey(adapter.GetStockId()) &&
            Def.costumeDefinition.costumes.ContainsKey(adapter.GetStockId()) &&
            adapter.IsSameGender();
    }

    protected override void RefreshCategory()
    {

    }

    /// <summary>
    /// Ignores category, itemId and force and redraws the current selection; if selectedStockId is
    /// null, it falls back to the last selected dress.
    /// </summary>
    protected override void RefreshUI(string category = null, string itemId = null, bool force = false)
    {
        UpdateForItemPurchase(selectedStockId, true);
    }

    public override void OnClickCategory(int index, bool force = false)
    {
    }

    /// <summary>
    /// Rebuilds the avatar from _curAvatarCostumeInfos under the keys default_0, default_1 and so
    /// on, then prunes selectedDressList to what is still worn, so try-on items drop out of the
    /// purchase area.
    /// </summary>
    public void OnClickReset()
    {
        LayeredAvatar avatar = _singleAvatarContext.GetAvatar();
        avatar.ResetCostume();
        for (int i = 0; i < _curAvatarCostumeInfos.Count; i++)
        {
            avatar.SetCostume("default_" + i, _curAvatarCostumeInfos[i]);
        }
        avatar.Apply();

        UpdateSelectedDressList();
        UnSelectAllItems();
        UpdateForItemPurchase(null, false);
    }

    /// <summary>
    /// A row for the other gender only shows a notice. Otherwise the item is dressed, every other
    /// selected row whose stock is no longer in selectedDressList is deselected, and the tapped row
    /// is marked selected and centred; rows are replaced with new DataPrototype values, with
    /// forGift and isDesign set to false.
    /// </summary>
    public override void OnClickStockItem(int index)
    {
        ShopListItemContext.DataPrototype targetStockItem =
            (ShopListItemContext.DataPrototype)items[index];

        if(targetStockItem.stockInfo.gender != GameData.Character.gender.ToString())
        {
            OverlayIconManager.Instance.ShowSimpleNotice(ST.Get("canNotPurchaseOtherGenderEventStock"));
            return;
        }

        string force_stock_id = targetStockItem.stockId;
        DressItem(force_stock_id);
        //!! 이벤트 상점은 여러개 선택 불가능하니 selected 애들 리셋
        for (int i = 0; i < items.Count; i++)
        {
            ShopListItemContext.DataPrototype item =
                (ShopListItemContext.DataPrototype)items[i];
            // Rows whose stock is still in selectedDressList after DressItem stay selected.
            if (item.isSelect && !selectedDressList.Contains(item.stockId))
            {
                items[i] = new ShopListItemContext.DataPrototype
                {
                    isSelect = false,
                    stockId = item.stockId,
                    stockInfo = item.stockInfo,
                    forGift = false,
                    forceLock = item.forceLock,
                    isDesign = false
                };
            }
        }
        //최종선택된 것
        items[index] = new ShopListItemContext.DataPrototype
        {
            isSelect = true,
            stockId = force_stock_id,
            stockInfo = targetStockItem.stockInfo,
            forGift = false,
            forceLock = targetStockItem.forceLock,
            isDesign = false
        };
        // 이벤트 상점에서 구매 버튼 활성화 시키기
        itemsGrid.SetCenterItemByIndex(index, 0.01f);
        UpdateForItemPurchase(force_stock_id);
    }


    /// <summary>
    /// Refreshes the purchase area. A null or empty itemId falls back to the last entry of
    /// selectedDressList, and the area is hidden only when both are empty. For example, with
    /// selectedDressList = [a, b] and itemId null, it shows b, b's cost and a count of 2. A
    /// non-empty id must be a key of eventStockMap.
    /// </summary>
    private void UpdateForItemPurchase(string itemId, bool forceImmediate = false)
    {
        var isEmpty = string.IsNullOrEmpty(itemId);

        if (isEmpty && !selectedDressList.IsNullOrEmpty())
        {
            itemId = selectedDressList.Last();
            isEmpty = false;
        }

        _makingItemIconBase.gameObject.SetActive(!isEmpty);
        ShowPurchaseBtn(!isEmpty);

        // Both are cleared before the branch, so a hidden area leaves no earlier selection behind.
        selectedProto = null;
        selectedStockId = null;
        if (isEmpty)
        {
            _selectedItemCnt.SetActive(false);
        }
        else
        {
            selectedProto = eventStockMap[itemId];
            selectedStockId = itemId;

            _makingItemIconBase.Set(itemId);
            UpdateCurrency();
            _selectedItemCnt.SetActive(true);
            // The number is how many costumes are selected, not a quantity of one item.
            _selectedItemCnt.GetComponentInChildren<Text>().text = this.selectedDressList.Count.ToString();
        }
    }


    /// <summary>
    /// Undresses first so that UpdateForItemPurchase(null) falls back to whatever is still
    /// selected, then marks the row unselected.
    /// </summary>
    public override void OnClickUndress(int index)
    {
        ShopListItemContext.DataPrototype targetStockItem =
         (ShopListItemContext.DataPrototype)items[index];
        string force_undress_stock_id = targetStockItem.stockId;
        UndressItem(force_undress_stock_id);
        UpdateForItemPurchase(null);

        items[index] = new ShopListItemContext.DataPrototype
        {
            stockId = force_undress_stock_id,
            isSelect = false,
            stockInfo = targetStockItem.stockInfo,
            forGift = false,
            forceLock = targetStockItem.forceLock,
            isDesign = false
        };
    }

    /// <summary>
    /// Every event stock that has a costume definition becomes a row, selected when it is in
    /// selectedDressList. centerNum ends at the last selected row, or 0 if none is selected, and
    /// the grid is centred there only when resetPos is set and there are more than two rows.
    /// </summary>
    protected override void RefreshItemList(bool resetPos = true)
    {
        items.Clear();

        int centerNum = 0;
        foreach (StockListItemAdapter adapter in stockList)
        {
            // stockList is built from eventStockMap, so this lookup finds every id it yields.
            StockPrototypeBase prototype = eventStockMap[adapter.GetStockId()];
            if (Def.costumeDefinition.costumes.ContainsKey(adapter.GetStockId()))
            {
                bool isSelect = AlreadySetCostume(adapter.GetStockId());
                if(isSelect)
                {
                    centerNum = items.Count;
                }

                items.Add(new ShopListItemContext.DataPrototype
                {
                    stockId = adapter.GetStockId(),
                    isSelect = isSelect,
                    stockInfo = prototype,
                    forGift = false,
                    isDesign = false
                });
            }
        }
        if (resetPos && items.Count > 2)
            itemsGrid.SetCenterItemByIndex(centerNum, 0.01f);
    }

    private bool AlreadySetCostume(string stockId)
    {
        return selectedDressList.Contains(stockId);
    }

    /**
     * 현재 입는 리스트에 있는것들 유지 하고 뺄 것들 빼기
     */
    protected override void UpdateSelectedDressList()
    {
        // Without an avatar, nothing is pruned and the button keeps its state.
        LayeredAvatar avatar = _singleAvatarContext.GetAvatar();
        if (avatar == null)
        {
            return;
        }

        // Removing in a second pass avoids skipping entries while indexing through
        // selectedDressList. For example, with [a, b] selected and [b, c] worn, deleteIds is [a]
        // and the list becomes [b].
        List<string> deleteIds = new List<string>();
        List<string> dressedIds = avatar.GetCostumeNameList();
        for (int i = 0; i < selectedDressList.Count; i++)
        {
            if (!dressedIds.Contains(selectedDressList[i]))
            {
                deleteIds.Add(selectedDressList[i]);
            }
        }
        for (int i = 0; i < deleteIds.Count; i++)
        {
            selectedDressList.Remove(deleteIds[i]);
        }

        bool exist = selectedDressList.Count > 0 ? true : false;
        ShowPurchaseBtn(exist);
    }

    /// <summary>
    /// Only toggles interactable, so the button stays visible.
    /// </summary>
    private void ShowPurchaseBtn(bool isShow, bool anim = true)
    {
        _purchaseButton.interactable = isShow;
    }

    /// <summary>
    /// Clears isSelect on every row and resets forGift and isDesign to false; selectedDressList is
    /// not changed.
    /// </summary>
    private void UnSelectAllItems()
    {
        for (int i = 0; i < items.Count; i++)
        {
            ShopListItemContext.DataPrototype item =
                (ShopListItemContext.DataPrototype)items[i];
            items[i] = new ShopListItemContext.DataPrototype
            {
                stockId = item.stockId,
                isSelect = false,
                stockInfo = item.stockInfo,
                forGift = false,
                forceLock = item.forceLock,
                isDesign = false
            };
        }
    }

    /// <summary>
    /// After the unbought-selection check, reopens the first specialised bag panel found in stack
    /// order, passing the parameters of its stacked instance. If none is found, it opens the plain
    /// MyBagPanel on the currently applied avatar and retains that avatar through the second Appear
    /// callback.
    /// </summary>
    public void OnClickMyBag()
    {
        LayeredAvatar avatar = null;
    
        CheckUnPurchaseItem(() =>
        {
            var panels = UI.GetAllPanelContextsInStack();

            for(int i = 0; i < panels.Count; i++)
            {
                PanelContext c = panels[i];
                if (c is ContestMyBagPanel)
                {
                    UI.Appear<ContestMyBagPanel>(p => p.Init(AvatarManager.GameAvatar), null, null, true);
                    return;
                }else if(c is FashionShowMyBagPanel)
                {
                    FashionShowMyBagPanel targetPanel = UI.GetPanelInStack<FashionShowMyBagPanel>() as FashionShowMyBagPanel;
                    UI.Appear<FashionShowMyBagPanel>(p => p.Init(targetPanel.stage, targetPanel.chapterIdx, targetPanel.npcIdx, targetPanel.stageNum), null, null, true);
                    return;
                }
                else if (c is AuditionMyBagPanel)
                {
                    AuditionMyBagPanel targetPanel = UI.GetPanelInStack<AuditionMyBagPanel>() as AuditionMyBagPanel;
                    UI.Appear<AuditionMyBagPanel>(p => p.Init(targetPanel.adId), null, null, true);
                    return;
                }
                else if (c is CoupleFashionShowEventMyBagPanel)
                {
                    CoupleFashionShowEventMyBagPanel targetPanel = UI.GetPanelInStack<CoupleFashionShowEventMyBagPanel>() as CoupleFashionShowEventMyBagPanel;
                    UI.Appear<CoupleFashionShowEventMyBagPanel>(p => p.Init(targetPanel.tc), null, null, true);
                    return;
                }
            }
            avatar = AvatarManager.CurrentAppliedAvatar;
            UI.Appear<MyBagPanel>(p => p.Init(avatar), p => AvatarManager.RetainAvatar(avatar), null, true);
        });
    }

    /// <summary>
    /// Requires selectedProto to be set, which UpdateForItemPurchase does just before calling this.
    /// </summary>
    private void UpdateCurrency()
    {
        _itemMakeCost.text = string.Format(ST.Get("format_digitGrouping"), selectedProto.cost);
    }

    /// <summary>
    /// Builds a cart from the event stock of every selected costume and opens CartPanel. In its
    /// close callback, the ids chosen for purchase go out in one EventItemPurchase packet for this
    /// event. Ids removed from the cart are undressed on both the avatar and the saver, and their
    /// rows are deselected.
    /// </summary>
    public void OnClickItemPurchase()
    {
        if (selectedDressList.IsNullOrEmpty() )
        {
            OverlayIconManager.Instance.ShowSimpleNotice(ST.Get("noPurchaseCostumes"));
            return;
        }

        Dictionary<string, StockPrototypeBase> stockMap = new Dictionary<string, StockPrototypeBase>();
        for (int i = 0; i < selectedDressList.Count; i++)
        {
            stockMap.Add(selectedDressList[i],eventStockMap[selectedDressList[i]]);
        }

        UI.Appear<CartPanel>(p =>
        {
            p.Init(stockMap);
        }, p =>
        {
            if (!p.purchaseItemIds.IsNullOrEmpty())
            {
                // Each rewarded costume that has a definition is reported to analytics by its
                // costume type.
                new Packet.EventItemPurchase(p.purchaseItemIds, eventInfo.eventId).Send((r) =>
                {
                    OnSuccessPurchase(r.rewards);
                    for (int i = 0; i < r.rewards.Count; i++)
                    {
                        string costumeId = r.rewards[i].GetCostumeId();

                        if (Def.costumeDefinition.costumes.ContainsKey(costumeId))
                        {
                            PhoneInterface.analyzerProvider.BuyClothes(Def.costumeDefinition.costumes[costumeId].type, GA.PathIntoShop.None);
                        }
                    }
                });
            }
            for (int i = 0; i < p.removedItemIds.Count; i++)
            {
                if (!Def.costumeDefinition.costumes.ContainsKey(p.removedItemIds[i]))
                    continue;

                CostumePrototype prototype = Def.costumeDefinition.costumes[p.removedItemIds[i]];

                UndressItem(p.removedItemIds[i]);
                _avatarDressSaver.Undress(prototype.type);

                for (int j = 0; j < items.Count; j++)
                {
                    ShopListItemContext.DataPrototype itemInfo = ((ShopListItemContext.DataPrototype)items[j]);
                    if (itemInfo.stockId == p.removedItemIds[i])
                    {
                        // Stops at the first row with that id, and the updated row is stored back
                        // into items.
                        itemInfo.isSelect = false;
                        items[j] = itemInfo;
                        break;
                    }
                }
            }

            // Shows the first remaining selection here, whereas a null id would fall back to the
            // last one.
            if (selectedDressList.IsNullOrEmpty())
            {
                UpdateForItemPurchase(null);
            }
            else
            {
                UpdateForItemPurchase(selectedDressList[0]);
            }
        }, null, true);
    }

    /// <summary>
    /// Clears any active search, then shows the reward panel. When that panel closes, each bought
    /// item leaves selectedDressList, its row is deselected, its worn CostumeInfo is collected, and
    /// it is passed to FashionShowConditionSubPanel when that panel needs it. Finally the collected
    /// costumes are saved and the balance is redrawn from eventInfo.cnt.
    /// </summary>
    private void OnSuccessPurchase(List<CReward> rewards)
    {
        if (searchOption != null)
        {
            OnClickSearchReset();
        }

        UI.Appear<SimpleRewardGetPanel>(p => p.Init(rewards, RewardFromType.Event, true), p =>
        {
            List<CostumeInfo> costumes = new List<CostumeInfo>();
            for (int i = 0; i < rewards.Count; i++)
            {
                CostumePrototype prototype = rewards[i].item.GetCostumePrototype();
                selectedDressList.Remove(rewards[i].item.itemId);

                // A bought item the dressing avatar is not wearing returns null and is left out of
                // the save.
                CostumeInfo info = _singleAvatarContext.GetAvatar().GetCostumeByItemId(rewards[i].item.itemId);
                if (info != null)
                {
                    costumes.Add(info);
                }

                for (int j = 0; j < items.Count; j++)
                {
                    ShopListItemContext.DataPrototype itemInfo = ((ShopListItemContext.DataPrototype)items[j]);
                    if (itemInfo.stockId == rewards[i].item.itemId)
                    {
                        itemInfo.isSelect = false;
                        items[j] = itemInfo;
                        break;
                    }
                }

                if (FashionShowConditionSubPanel.NeedToShow())
                {
                    FashionShowConditionSubPanel.AddPurchasedItem(prototype.type, rewards[i].item.itemId);
                }
            }
            if (selectedDressList.IsNullOrEmpty())
            {
                UpdateForItemPurchase(null);
            }
            else
            {
                UpdateForItemPurchase(selectedDressList[0]);
            }
            StartCoroutine(_avatarDressSaver.Save(costumes));
            _labelShopMoney.text = string.Format(ST.Get("format_digitGrouping"), eventInfo.cnt);
        }, null, true);
    }

    public override void SetAvatarVisible(bool isVisible)
    {
        _singleAvatarContext.SetAllAvatarVisible(isVisible);
    }

    public override void OnClickAllSetWear(int index)
    {
    }

    /// <summary>
    /// Picks the 'ub' category clip for the avatar's gender (anim_w for Gender.w, otherwise anim_m)
    /// and copies the touch controller's animation map in as comeback clips. It then disables touch
    /// animation and starts the emotion controller on the first clip.
    /// </summary>
    protected override void ResetAnim()
    {
        var avatar = _singleAvatarContext.GetAvatar();
        var animationController = avatar.EmotionAnimationController;

        var animName = avatar.gender == Gender.w
                        ? Def.costumeDefinition.category["ub"].anim_w
                        : Def.costumeDefinition.category["ub"].anim_m;
        var animClip = ABManager.LoadAsset<AnimationClipHolder>(animName + ".fbx");
        var comebackAnimClipInfoMap = new Dictionary<string, EmotionAnimationClipInfo>();

        var touchAnimController = avatar.GetComponent<TouchAvatarAnimController>();
        touchAnimController.cam = _singleAvatarContext.avatarCamera;
        comebackAnimClipInfoMap.AddRange(touchAnimController.GetAnimInfoMap());
        touchAnimController.enabled = false;

        animationController.Init(animClip.animationClips[0], comebackAnimClipInfoMap);
    }
}
