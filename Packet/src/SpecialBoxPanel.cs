/*
 * Shows the special-box sets whose sale window is open as a snapping horizontal carousel. Each set
 * gets a female and a male avatar in a 3D view that follows the scroll, and the panel also shows
 * prices and purchase and preview buttons. RefreshItemList fills _items and the page indicator in
 * parallel, and InitLazyLoad builds two avatars per entry of _items in w, m order, so set i owns
 * avatar indexes 2i and 2i+1, which OnLazyLoadDone records in avatarTransformMap. Snapping sets
 * currentIndex and selectedSetStockId, which purchase and preview read, and can start a delayed
 * LoadAvatar for a set with no avatars yet. OnScrollValueChage keeps the avatar camera and the
 * background aligned with the list.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Packet;
using System;

public class SpecialBoxPanel : PanelContext
{
	[SerializeField]
	private AvatarContext _avatarContext;

	[SerializeField]
	private Text _textHavingBrandnewCnt;

    [SerializeField]
    private GameObject[] _areaHavingSVoucher;

    [SerializeField]
    private GameObject[] _areaNonHavingSVoucher;

    [SerializeField]
    private Text[] _textGemPrice;

    [SerializeField]
    private Text[] _textSVoucherCnt;

    [SerializeField]
    private Button _prevBtnObj;

    [SerializeField]
    private Button _nextBtnObj;

    /// <summary>
    /// Scales list offsets in UI units into world units, for both the camera x and the avatar
    /// spacing; at 0.001, a 1000-wide cell maps to 1 unit.
    /// </summary>
    [SerializeField]
    private float _avatarMoveFactor = 0.001f;

    /// <summary>
    /// Added to the camera position: x on top of the scroll-derived x, and y on top of the captured
    /// initial y.
    /// </summary>
    [SerializeField]
    private Vector2 offset = new Vector2(0f, 1.52f);

    [SerializeField]
    private ListItemSource _items;

    [SerializeField]
    private ListItemSource _items_pageIndicator;

    /// <summary>
    /// Index of the centered set, kept in step with the snap grid by OnSnapEnd and reset to 0 by
    /// RefreshItemList.
    /// </summary>
    private int currentIndex = 0;

    /// <summary>
    /// Key into Def.stockDefinition_c.sSetList for the centered set, read by purchase, preview and
    /// costume lookups.
    /// </summary>
    private string selectedSetStockId;

    private Transform bgTransform;

    /// <summary>
    /// Set once the starting camera position is captured, so later scroll updates keep the original
    /// y and z instead of compounding offset.y.
    /// </summary>
    private bool isInitCamPos;
    private Vector3 initCameraPos;

    /// <summary>
    /// Maps a set index to its two avatar transforms by gender; its Count also decides which avatar
    /// indexes LoadAvatar reads back.
    /// </summary>
    private Dictionary<int, Dictionary<Gender, Transform>> avatarTransformMap = new Dictionary<int, Dictionary<Gender, Transform>>();

    /// <summary>
    /// True while LoadAvatar is building avatars past its delay, which stops OnSnapEnd from
    /// starting a second load.
    /// </summary>
    private bool nowLoading = false;
    /// <summary>
    /// Handle to a LoadAvatar still in its initial delay; it is nulled once the delay ends, so
    /// drags and arrow presses can only cancel a load that hasn't begun.
    /// </summary>
    private Coroutine loadAvatarCor = null;

    protected override void Awake()
    {
        base.Awake();

		// Binders cast the list data directly, so _items must hold DataPrototype values and the
		// page indicator must hold bools.
		_items.Binder = delegate(int index, ListItemContext gameObject, object dataObject)
		{
			var listItem = gameObject as NewBrandListItemContext;
			listItem.data = (NewBrandListItemContext.DataPrototype)dataObject;
		};

        _items_pageIndicator.Binder = delegate (int index, ListItemContext gameObject, object dataObject)
        {
            var listItem = gameObject as PageIndicatorListItemContext;
            listItem.select = (bool)dataObject;
        };

        // Every finished snap reaches OnSnapEnd, which is the only place currentIndex follows the
        // scroll.
        _items.GetComponent<UIGridSnapEx>().onSnapEndHandler = OnSnapEnd;

        _avatarContext.Init(0, false, 0, 0);
    }

	public override bool IsLogicalMasterPanel()
	{
		return true;
	}

	protected override IEnumerator InitLazyLoad(bool appearing)
	{
		if (appearing)
		{
			// Clearing all avatars restarts indexing at 0, which OnLazyLoadDone relies on when it
			// reads avatars by position 2i and 2i+1.
			_avatarContext.RemoveAvatarAll();
			var avatarDataHolders = new List<AvatarDataHolder>();

			for (int i = 0; i < _items.Count; ++i)
			{
				var items = (NewBrandListItemContext.DataPrototype)_items[i];
				// One holder per gender, filled from the set's costumes according to each
				// costume's own gender.
				Dictionary<Gender, CCharacterCostumeHolder> costumeHolderMap = new Dictionary<Gender, CCharacterCostumeHolder>();
				costumeHolderMap[Gender.w] = new CCharacterCostumeHolder();
				costumeHolderMap[Gender.m] = new CCharacterCostumeHolder();
				costumeHolderMap[Gender.w].gender = Gender.w;
				costumeHolderMap[Gender.m].gender = Gender.m;

				foreach (KeyValuePair<string, CostumePrototype> elem in Def.stockDefinition_c.sSetList[items.setId].costumes)
				{
					string costumeId = elem.Key;
					Gender gender = elem.Value.gender;

					var ccostume = new CCostumeItem();

					ccostume.itemId = elem.Key;
					costumeHolderMap[gender].costumes.Add(ccostume.GetCostumeInfo());
				}

				// Female first, then male; this order is what makes avatar 2i female and 2i+1
				// male.
				avatarDataHolders.Add(AvatarDataHolder.Make(costumeHolderMap[Gender.w], "stand", false));
				avatarDataHolders.Add(AvatarDataHolder.Make(costumeHolderMap[Gender.m], "stand", false));
			}

			yield return _avatarContext.AddAvatar(avatarDataHolders);
		}
		else
		{
			yield return null;
		}
	}
		
	protected override IEnumerator OnLazyLoadDone()
	{
        yield return base.OnLazyLoadDone();

        for (int i = 0; i < _items.Count; ++i)
        {
            // Assumes AddAvatar created exactly two avatars per item, in the order InitLazyLoad
            // built them; for example, set 3 uses avatars 6 and 7.
            var avatarW = _avatarContext.GetAvatar(i * 2);
            var avatarM = _avatarContext.GetAvatar(i * 2 + 1);

            avatarTransformMap[i] = new Dictionary<Gender, Transform>();
            avatarTransformMap[i][Gender.w] = avatarW.transform;
            avatarTransformMap[i][Gender.m] = avatarM.transform;

            StartCoroutine(InitAvatar(avatarTransformMap[i], i));
        }

        // Positions the camera and background once the avatars exist, without waiting for a scroll
        // event.
        OnScrollValueChage();
    }


	protected override void OnAppearStart()
	{
		base.OnAppearStart();
		Init();
	}

	public override void InitBackground()
	{
        base.InitBackground();

        // The background carries its own list with one image per set, in _items order, so
        // background page i matches set i.
        ListItemSource listItemSource = _bg.GetComponentInChildren<ListItemSource>();

        listItemSource.Binder = delegate (int index, ListItemContext gameObject, object dataObject)
        {
            var listItem = gameObject as SpecialBoxBGListItemContext;
            listItem.imgName = (string)dataObject;
        };

        listItemSource.Clear();

        for (int i = 0; i < _items.Count; i++)
        {
            var items = (NewBrandListItemContext.DataPrototype)_items[i];
            listItemSource.Add(Def.stockDefinition_c.sSetList[items.setId].backImg);
        }

        // Kept so OnScrollValueChage can move the background along with the item list.
        bgTransform = listItemSource.transform;
    }

    public void OnClickPurchase(string gender)
    {
        var costumeIds = GetSetCostumeIdsByGender(gender);
        // Despite its name, this counts the costumes of this gender the player lacks: those in
        // neither gender's items and not waiting as a messenger reward.
        int ownItemCnt = 0;
        foreach (var id in costumeIds)
        {
            if (GameData.Items.HaveItemByItemId(id) == false && GameData.OtherGenderItems.HaveItemByItemId(id) == false && GameData.RemainMessengerRewards.HasRewardByCostumeId(id) == false)
            {
                ownItemCnt += 1;
            }
        }

        // No costume is left to gain, so the purchase is refused before any price check.
        if (ownItemCnt == 0)
        {
            OverlayIconManager.Instance.ShowSimpleNoticeST("AlreadyAllSetPurchase");
            return;
        }

        ShopItemPrototype item = Def.stockDefinition_c.shopItems["sBoxOne"];
        int sBoxVoucher = GameData.Account.sBoxVoucher;
        // Holding any voucher skips the currency check; with 0 vouchers, the price of "sBoxOne"
        // must be covered or nothing is sent.
        if (sBoxVoucher <= 0 && !GameData.EnsureAssetEnough(item.price.currency, item.price.AdjustedPrice))
        {
            return;
        }

        // No request is sent until a set has been selected.
        if (selectedSetStockId != null)
        {
            new SpecialBoxPurchase(selectedSetStockId, "sBoxOne", gender).Send((d) =>
            {
                UI.Appear<SimpleRewardGetPanel>((p) =>
                {
                    p.Init(d.rewards, RewardFromType.SpecialBox);
                }, 
                (p) =>
                {
                    // Prices are redrawn in the reward panel's second callback, so the voucher
                    // count shown reflects the purchase.
                    RefreshPrice();
                }, 
                null, true);
            });
        }
    }

    private void Init()
    {
        // With no set on sale, the message box leads out through OnClickBack.
        if (!RefreshItemList())
        {
            UI.ShowMessageBoxST("NoItemsInSpecialShop", () => OnClickBack(), false);
        }
        RefreshPrice();

        nowLoading = false;
    }

    private void RefreshPrice()
    {
        var needToUseVoucher = GameData.Account.sBoxVoucher > 0;
        // The two area arrays and the two text arrays are walked by the same index, so each must
        // be at least as long as _areaHavingSVoucher.
        for (int i = 0; i < _areaHavingSVoucher.Length; ++i)
        {
            _areaHavingSVoucher[i].SetActive(needToUseVoucher);
            _areaNonHavingSVoucher[i].SetActive(!needToUseVoucher);
            if (needToUseVoucher)
            {
                _textSVoucherCnt[i].text = string.Format(ST.Get("format_ticket"), GameData.Account.sBoxVoucher);
            }
            else
            {
                // Every set shows the price of the same "sBoxOne" shop item, which is also the
                // item OnClickPurchase sends.
                ShopItemPrototype item = Def.stockDefinition_c.shopItems["sBoxOne"];
                _textGemPrice[i].text = ST.GetDigitGroupingNumber(item.price.AdjustedPrice);
            }
        }

        _textHavingBrandnewCnt.text = string.Format(ST.Get("format_item"), GameData.BrandNewItemCnt.ToString());
    }

    private bool RefreshItemList()
    {
        currentIndex = 0;
        _items.Clear();

        _items_pageIndicator.Clear();


        var setList = Def.stockDefinition_c.sSetList;
        DateTime nowUtc = Util.SyncUtcNow;


        if (setList != null)
        {
            foreach (var item in setList)
            {
                // Keeps only sets whose window strictly contains the synced UTC time; a set
                // starting or ending exactly now is skipped.
                if (!(item.Value.startDate < nowUtc && nowUtc < item.Value.endDate)) continue;

                _items.Add(new NewBrandListItemContext.DataPrototype(item.Key));
                // One indicator per listed set, all unselected until UpdateSelectedStock marks the
                // current one.
                _items_pageIndicator.Add(false);
            }
        }

        // An empty list returns before UpdateSelectedStock, which would otherwise index _items[0].
        if (_items.Count == 0) return false;

        _items.GetComponent<UIGridEx>().SetCenterItemByIndex(currentIndex, 0.5f);

        UpdateSelectedStock();

        return true;
    }

    public void OnDragBegin()
    {
        // A drag cancels a LoadAvatar still waiting out its delay, so avatars aren't built for a
        // set the user is scrolling away from.
        if (loadAvatarCor != null)
        {
            StopCoroutine(loadAvatarCor);
            loadAvatarCor = null;
        }
    }

    private void OnSnapEnd()
    {
        currentIndex = _items.GetComponent<UIGridSnapEx>().curIdx;
        selectedSetStockId = ((NewBrandListItemContext.DataPrototype)_items[currentIndex]).setId;

        UpdateSelectedStock();

        // Loads only while the panel is on top, with no delay pending and no load running, and
        // only for a set missing from avatarTransformMap.
        if (state == PanelState.Top && loadAvatarCor == null && nowLoading == false)
        {
            if (avatarTransformMap.ContainsKey(currentIndex) == false)
            {
                loadAvatarCor = StartCoroutine(LoadAvatar(currentIndex));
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

        // Camera x follows the list: for example, cellWidth 1000, anchored x -1500, factor 0.001
        // and offset x 0 give (500 - 1500) * 0.001 = -1, while z stays at the captured start.
        _avatarContext.avatarCamera.transform.position = new Vector3(((_items.GetComponent<UIGridEx>().cellWidth / 2f) + _items.GetComponent<RectTransform>().anchoredPosition.x) * _avatarMoveFactor + offset.x,
                                                                     initCameraPos.y + offset.y,
                                                                     initCameraPos.z);

        if (bgTransform != null)
        {
            bgTransform.localPosition = _items.transform.localPosition;
        }
    }

    public void OnClickNext()
    {
        // Cancels a delayed load as OnDragBegin does, then centers the next cell; currentIndex
        // changes only when the snap ends.
        if (loadAvatarCor != null)
        {
            StopCoroutine(loadAvatarCor);
            loadAvatarCor = null;
        }

        _items.GetComponent<UIGridSnapEx>().MoveCenterByIndex(currentIndex + 1);
    }

    public void OnClickPrev()
    {
        if (loadAvatarCor != null)
        {
            StopCoroutine(loadAvatarCor);
            loadAvatarCor = null;
        }

        _items.GetComponent<UIGridSnapEx>().MoveCenterByIndex(currentIndex - 1);
    }

    private void UpdateSelectedStock()
    {
        selectedSetStockId = ((NewBrandListItemContext.DataPrototype)_items[currentIndex]).setId;

        // The previous arrow is disabled on the first set, and the next arrow on the last, judged
        // by the indicator count, which matches _items.
        if (currentIndex == 0)
        {
            _prevBtnObj.interactable = false;
        }
        else
        {
            _prevBtnObj.interactable = true;
        }

        if (currentIndex == _items_pageIndicator.Count - 1)
        {
            _nextBtnObj.interactable = false;
        }
        else
        {
            _nextBtnObj.interactable = true;
        }

        for (int i = 0; i < _items_pageIndicator.Count; i++)
        {
            _items_pageIndicator[i] = (i == currentIndex);
        }
    }

    private List<string> GetSetCostumeIdsByGender(string gender)
    {
        var costumeIds = new List<string>();
        foreach (var costume in Def.stockDefinition_c.sSetList[selectedSetStockId].costumes)
        {
            // Compares against the enum name, so callers pass a Gender member name such as "w" or
            // "m"; any other string yields an empty list.
            if (costume.Value.gender.ToString() == gender)
            {
                costumeIds.Add(costume.Key);
            }
        }

        return costumeIds;
    }

    public void OnClickViewList(string gender)
    {
        UI.Appear<SetViewDialog>((p) =>
        {
            // The preview dialog gets the selected set and its costume ids for the chosen gender.
            p.Init(selectedSetStockId, GetSetCostumeIdsByGender(gender));
        }, null, null, true);
    }

	private IEnumerator LoadAvatar(int index)
	{
        // The delay gives fast scrolling time to cancel the load before anything is built.
        yield return new WaitForSeconds(1.5f);

        // Once the delay is over, the load can't be cancelled; nowLoading blocks other loads
        // instead.
        loadAvatarCor = null;
        nowLoading = true;

		var avatarDataHolders = new List<AvatarDataHolder>();
        
        var data = (NewBrandListItemContext.DataPrototype)_items[index];

        Dictionary<Gender, CCharacterCostumeHolder> costumeHolderMap = new Dictionary<Gender, CCharacterCostumeHolder>();
        costumeHolderMap[Gender.w] = new CCharacterCostumeHolder();
        costumeHolderMap[Gender.m] = new CCharacterCostumeHolder();
        costumeHolderMap[Gender.w].gender = Gender.w;
        costumeHolderMap[Gender.m].gender = Gender.m;

        foreach (KeyValuePair<string, CostumePrototype> elem in Def.stockDefinition_c.sSetList[data.setId].costumes)
        {
            string costumeId = elem.Key;
            Gender gender = elem.Value.gender;

            var ccostume = new CCostumeItem();

            ccostume.itemId = elem.Key;
            costumeHolderMap[gender].costumes.Add(ccostume.GetCostumeInfo());
        }

        avatarDataHolders.Add(AvatarDataHolder.Make(costumeHolderMap[Gender.w], "stand", false));
        avatarDataHolders.Add(AvatarDataHolder.Make(costumeHolderMap[Gender.m], "stand", false));

        yield return _avatarContext.AddAvatar(avatarDataHolders);

        // The new avatars are read as appended after two per existing map entry: with 3 sets
        // mapped they sit at 6 and 7, read before this set's own entry raises Count.
        var avatar_w = _avatarContext.GetAvatar(avatarTransformMap.Count * 2);
        var avatar_m = _avatarContext.GetAvatar(avatarTransformMap.Count * 2 + 1);

        avatarTransformMap[index] = new Dictionary<Gender, Transform>();
        avatarTransformMap[index][Gender.w] = avatar_w.transform;
        avatarTransformMap[index][Gender.m] = avatar_m.transform;
        
        StartCoroutine(InitAvatar(avatarTransformMap[index], index));

        nowLoading = false;
    }

    private IEnumerator InitAvatar(Dictionary<Gender, Transform> avatarTMap, int index)
    {
        var data = (NewBrandListItemContext.DataPrototype)_items[index];
        SpecialBoxSetPrototype setDef = Def.stockDefinition_c.sSetList[data.setId];

        foreach(var elem in avatarTMap)
        {
            LayeredAvatar avatar = elem.Value.GetComponent<LayeredAvatar>();
            EmotionAnimationController eac = avatar.EmotionAnimationController;
            string animName = elem.Key == Gender.w ? setDef.anim_w : setDef.anim_m;
            Dictionary<string, EmotionAnimationClipInfo> animInfoMap = null;
            AnimationClipHolder idle = null;

            var npcAni = Def.npcDefinition.npcAnis[animName];
            // Fills idle and animInfoMap from this set's animation definition; idle's first clip
            // becomes the controller's base clip.
            npcAni.GetAnimSequence(out idle, ref animInfoMap, "action", false);

            eac.Init(idle.animationClips[0], animInfoMap);


            yield return null;
            
            // Type 0 plays only action0; other types play action0 through actionN-1, one per clip
            // in ani, with the type passed as the loop type.
            int aniCnt = npcAni.type == 0 ? 1 : npcAni.ani.Count;
            var aniNames = new List<string>();
            for (int i = 0; i < aniCnt; ++i)
            {
                aniNames.Add(string.Format("action{0}", i));
            }

            avatar.EmotionAnimationController.PlaySeq(aniNames, loopType: npcAni.type, crossFadeOffset: 0.5f);

            Vector3 initPos = Vector3.zero;
            Vector3 initRot = Vector3.zero;

            if (elem.Key == Gender.w)
            {
                initPos = new Vector3(setDef.pos_w[0], setDef.pos_w[1], setDef.pos_w[2]);
                initRot = new Vector3(setDef.rot_w[0], setDef.rot_w[1], setDef.rot_w[2]);
            }
            else
            {
                initPos = new Vector3(setDef.pos_m[0], setDef.pos_m[1], setDef.pos_m[2]);
                initRot = new Vector3(setDef.rot_m[0], setDef.rot_m[1], setDef.rot_m[2]);
            }

            // Spaces sets one cell apart in world units from the list centre, plus the set's own
            // x; for example, 3 sets, cellWidth 1000 and factor 0.001 put set 0 at 1.5 and set 2
            // at -0.5.
            avatar.transform.localPosition = new Vector3((_items.Count / 2f - index) * _items.GetComponent<UIGridEx>().cellWidth * _avatarMoveFactor + initPos.x, initPos.y, initPos.z);
            avatar.transform.localEulerAngles = initRot;
            // With root motion off, clip movement can't carry the avatar away from the pose set
            // above.
            avatar.Animator.applyRootMotion = false;
        }
    }

    public void OnClickShowGachaTable()
    {
        // The probability page address comes from the general definition and opens in the native
        // web view.
        var url = Def.generalDefinition.url["urlGachaProbSpecialBox"];

        PhoneInterface.nativeProvider.ShowWebPage(url);
    }
}
