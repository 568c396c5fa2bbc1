/*
 * Runs new-character creation in three stages, face (0), dress (1) and name (2), on one default
 * avatar of the chosen gender. Init stores the gender and shows only the first stage object; once
 * lazy loading has added the avatar, setting stageNum = 0 starts the flow. Setting the stage fills
 * category tabs for that stage's parts, which sets selectedCategory and rebuilds the costume list
 * from the initial selectable dresses. Item clicks and random sets change the avatar's costumes.
 * OnClickCreateCharacter validates the name, sends the creation request, then selects the new
 * character and moves to the main screen.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class CharacterCreatePanel : PanelContext
{
    [SerializeField]
    private AvatarContext _avatarContext;
    [SerializeField]
    protected ShopCamera _shopCamScript;
    [SerializeField]
    protected UIShopPreviewAvatarRect _shopPreviewAvatarRectScript;

    [SerializeField]
    private Toggle[] _stageToggles;
    [SerializeField]
    private GameObject[] _stageObjs;
    [SerializeField]
    protected GameObject itemObjs;
    [SerializeField]
    protected ListItemSource items;
    [SerializeField]
    protected ListItemSource items_category;
    [SerializeField]
    protected InputField _inputCharacterName;
    [SerializeField]
    protected Text _inputLengthText;

    /// <summary>
    /// Category keys that get tabs on the face stage.
    /// </summary>
    HashSet<string> facePart = new HashSet<string>()
    {
        "face",
        "skinColor",
    };
    /// <summary>
    /// Category keys that get tabs on the dress stage.
    /// </summary>
    HashSet<string> dressPart = new HashSet<string>()
    {
        "ub",
        "lb",
        "ft",
        "ublb",
        "hr"
    };

    Gender selectedGender;

    protected string _selectedCategory;

    /// <summary>
    /// True while a random dress set is being applied; it blocks another random pick until Apply
    /// reports done.
    /// </summary>
    private bool isApplying;

    public CharacterCreatePanel() : base()
    {
        _showStatusBar = false;
        _opaqueFullscreen = true;
    }

    /// <summary>
    /// Setting the category zooms the shop camera to it ("coupon" and "tattoo" use the "lbub" zoom)
    /// and rebuilds the item list on every assignment.
    /// </summary>
    virtual public string selectedCategory
    {
        get
        {
            return _selectedCategory;
        }
        set
        {
            _selectedCategory = value;
            if (_shopCamScript != null)
            {
                if (selectedCategory == "coupon" || selectedCategory == "tattoo") // temp fix
                {
                    _shopCamScript.ChangeZoomCamera("lbub");
                }
                else
                {
                    _shopCamScript.ChangeZoomCamera(selectedCategory);
                }
            }
            RefreshItemList();
        }
    }

    private int _stageNum;
    /// <summary>
    /// Setting the stage makes only the toggles below it interactable; for example, stage 1 leaves
    /// toggle 0 usable and toggles 1 and 2 not. It then shows that stage's object and loads the
    /// stage's content.
    /// </summary>
    private int stageNum
    {
        get
        {
            return _stageNum;
        }
        set
        {
            _stageNum = value;

            for (int i = 0; i < _stageToggles.Length; i++)
                _stageToggles[i].interactable = (i < _stageNum);

            _stageObjs[stageNum].SetActive(true);

            switch (stageNum)
            {
                case 0:
                    itemObjs.SetActive(true);
                    FillItem(facePart);
                    break;
                case 1:
                    itemObjs.SetActive(true);
                    FillItem(dressPart);
                    break;
                case 2:
                    itemObjs.SetActive(false);
                    _inputCharacterName.characterLimit = Def.generalDefinition.characterNameLengthLimit;
                    _inputCharacterName.text = string.Empty;
                    // The counter starts at "0/limit" because the field was just cleared.
                    _inputLengthText.text = $"{0}/{Def.generalDefinition.characterNameLengthLimit}";
                    break;
            }
        }
    }

    /// <summary>
    /// Adds tabs in the category definition's order, one for each category in the filter that at
    /// least one existing initial-select dress belongs to. The first tab added is marked selected,
    /// and tab 0 is then read, so at least one category must match.
    /// </summary>
    private void FillItem(HashSet<string> partFilter)
    {
        items_category.Clear();

        foreach (var category in Def.costumeDefinition.category)
        {
            if (!partFilter.Contains(category.Key))
                continue;

            foreach (var costumeId in Def.costumeDefinition.initSelectDresses)
            {
                if (!Def.costumeDefinition.costumes.ContainsKey(costumeId)) continue;
                var dress = Def.costumeDefinition.costumes[costumeId];
                if(dress.IsEnsureCategory(category.Key))
                {
                    items_category.Add(new CategoryListItemContext.DataPrototype(category.Key, false, items_category.Count == 0, selectedGender,  false));
                    break;
                }
            }
        }

        items_category.GetComponent<UIGridEx>().SetCenterItemByIndex(0, 0.5f);
        selectedCategory = (items_category[0] as CategoryListItemContext.DataPrototype).category;

        _shopCamScript.InitStage(selectedCategory, _bg, selectedGender);

        // The camera coroutine runs after each stage fill.
        this.StartCoroutine(_AvatarCameraInitPos());
    }

    private IEnumerator _AvatarCameraInitPos()
    {
        // Raises the rotation threshold to 100 for one second, then sets it back to 1.
        _avatarContext.avatarCamera.GetComponent<TargetCamera>().rotationSpeedInThreshold = 100.0f;
        yield return new WaitForSeconds(1.0f);
        _avatarContext.avatarCamera.GetComponent<TargetCamera>().rotationSpeedInThreshold = 1.0f;
    }

    public override bool OnHardwareBack(Action action = null)
    {
        // don't hide when hw back pushed
        return true;
    }

    protected override void Awake()
    {
        base.Awake();
        _avatarContext.Init(0, false, 0, 0);

        // Every name edit goes through OnInputTextChanged, which truncates the text and updates
        // the length label.
        _inputCharacterName.onValueChanged.AddListener(OnInputTextChanged);

        items_category.Binder = (index, gameObject, dataObject) =>
        {
            var item = (gameObject as CategoryListItemContext);
            item.data = (CategoryListItemContext.DataPrototype)dataObject;
            item.index = index;
            item.OnClickHandler = OnClickCategory;

        };
        items.Binder = (index, gameObject, dataObject) =>
        {
            var item = (gameObject as UserCreateListItemContext);
            item.data = dataObject as UserCreateListItemContext.DataPrototype;
            item.index = index;
            item.OnClickHandler = OnClickItem;
        };
    }

    public void Init(Gender createGender)
    {
        selectedGender = createGender;
        _shopPreviewAvatarRectScript.shopCamScript = _shopCamScript;
        // Only stage object 0 starts visible; null entries in the array are skipped.
        _stageObjs[0].SetActive(true);
        for (int i = 1; i < _stageObjs.Length; i++)
        {
            if (_stageObjs[i] != null)
            {
                _stageObjs[i].SetActive(false);
            }
        }
    }

    protected override void OnCovered(bool keepActivity)
    {
        base.OnCovered(keepActivity);
        if (!keepActivity)
        {
            _avatarContext.RemoveAvatarAll();
        }
    }

    protected override void OnDisappearFinish()
    {
        base.OnDisappearFinish();

        _avatarContext.RemoveAvatarAll();
    }

    protected override IEnumerator InitLazyLoad(bool appearing)
    {
        // Clears earlier avatars so the default avatar is the one read through GetAvatar(0).
        _avatarContext.RemoveAvatarAll();

        List<AvatarDataHolder> avatarDataHolders = new List<AvatarDataHolder>();
        avatarDataHolders.Add(AvatarDataHolder.GetDefaultData(selectedGender, "stand"));
        yield return _avatarContext.AddAvatar(avatarDataHolders, false);
    }

    protected override IEnumerator OnLazyLoadDone()
    {
        yield return base.OnLazyLoadDone();

        _avatarContext.StartAnimationAll();

        _shopPreviewAvatarRectScript.avatar = _avatarContext.GetAvatar(0);
        // Stage 0 is entered only after the avatar exists, because filling the tabs rebuilds the
        // list from its worn costumes.
        stageNum = 0;
        _stageToggles[0].isOn = true;
        _bg.transform.localPosition = new Vector3(-DressRoomPanelBase.fullscreenBgOffset, 0.0f, 0.0f);
        isApplying = false;
    }

    public void OnClickFaceToggle(bool val)
    {
        if (!val) return;
        // Each stage toggle handler ignores the "off" event, hides the previous stage object, then
        // sets the new stage.
        prevStageObjHide(stageNum);
        stageNum = 0;
    }
    public void OnClickDressToggle(bool val)
    {
        if (!val) return;
        prevStageObjHide(stageNum);
        stageNum = 1;
    }
    public void OnClickNameToggle(bool val)
    {
        if (!val) return;
        prevStageObjHide(stageNum);
        stageNum = 2;
    }

    public void OnClickSelectFace()
    {
        // Advances by turning the next toggle on instead of setting stageNum directly.
        _stageToggles[1].isOn = true;
    }

    public void OnClickRandomSelectDress()
    {
        if (isApplying)
            return;

        LayeredAvatar avatar = _avatarContext.GetAvatar(0);
        // Picks one random dress set for the gender. Each costume is set without applying, and
        // Apply then runs once.
        List<string> dressSet = Def.costumeDefinition.initDressSet[selectedGender].GetRandom();
        for (int i = 0; i < dressSet.Count; i++)
        {
            avatar.SetCostume(dressSet[i], false);
        }

        isApplying = true;
        Util.RunIfAsyncRequestDone(this, avatar.Apply(false), (bool done) =>
        {
            isApplying = false;
        });
        // The list is rebuilt right away from the costumes just set, before Apply has finished.
        RefreshItemList();
    }

    public void OnClickSelectDress()
    {
        _stageToggles[2].isOn = true;
        _shopCamScript.ChangeZoomCamera(selectedCategory);
    }

    private void prevStageObjHide(int prevStage)
    {
        if (_stageObjs[prevStage] != null)
        {
            _stageObjs[prevStage].SetActive(false);
        }
    }

    private void RefreshItemList()
    {
        // Lists initial-select dresses that match both the gender and the current category,
        // skipping ids missing from the costume table. The grid centers on the last worn match:
        // with matches 0 to 4 and item 3 worn it centers on 3, and with none worn on 0.
        items.Clear();

        var list = Def.costumeDefinition.initSelectDresses;
        int centerIndex = 0;
        var curAvatarCostumeMap = GetCurAvatarCostumeMap();
        for (var i = 0; i < list.Count; i++)
        {
            var costumeId = list[i];
            if (!Def.costumeDefinition.costumes.ContainsKey(costumeId)) continue;
            var costume = Def.costumeDefinition.costumes[costumeId];
            if(costume.gender == selectedGender && costume.IsEnsureCategory(selectedCategory))
            {
                bool alreadySet = AlreadySetCostume(costumeId, curAvatarCostumeMap);
                if (alreadySet)
                    centerIndex = items.Count;
                items.Add(new UserCreateListItemContext.DataPrototype { costumeId = costumeId, isSelect = alreadySet});
            }
        }
        items.GetComponent<UIGridEx>().SetCenterItemByIndex(centerIndex, 0.5f);
    }

    private Dictionary<string, bool> GetCurAvatarCostumeMap()
    {
        List<CostumeInfo> costumeList = _avatarContext.GetAvatar(0).GetCostumeList();
        // Used as a set of worn costume ids (di), so duplicate ids collapse into one key.
        Dictionary<string, bool> costumeMap = new Dictionary<string, bool>();
        foreach (var costumeInfo in costumeList)
        {
            costumeMap[costumeInfo.di] = true;
        }
        return costumeMap;
    }

    private bool AlreadySetCostume(string costumeId, Dictionary<string, bool> curAvatarCostumeMap)
    {
        return curAvatarCostumeMap.ContainsKey(costumeId);
    }

    void OnClickCategory(int index, bool force = false)
    {
        // Assigning the category already refreshes the item list; the tabs are then rebuilt so
        // that only the clicked index is selected.
        selectedCategory = (items_category[index] as CategoryListItemContext.DataPrototype).category;
        for (var i= 0; i< items_category.Count; i++)
        {
            var category = (items_category[i] as CategoryListItemContext.DataPrototype).category;
            items_category[i] = new CategoryListItemContext.DataPrototype(category, false, i == index, selectedGender, false);
        }
        items_category.GetComponent<UIGridEx>().SetCenterItemByIndex(index, 0.01f);
    }

    void OnClickItem(int index)
    {
        UserCreateListItemContext.DataPrototype data = (items[index] as UserCreateListItemContext.DataPrototype);
        string dressId = data.costumeId;
        DressItem(dressId);
        // Rebuilding the list moves the selection mark to the costume just put on.
        RefreshItemList();
    }

    void DressItem(string costumeId)
    {
        LayeredAvatar avatar = _avatarContext.GetAvatar(0);

        avatar.SetCostume(costumeId, false);
        // Applies without waiting for the result and without the isApplying check used by the
        // random pick.
        avatar.Apply(false);
    }

    public void OnClickCreateCharacter()
    {
        // Checks run in order on the trimmed name: empty, fewer than two characters, disallowed
        // characters, then prohibited words. The first check that fails shows its message and
        // stops the method.
        var characterName = _inputCharacterName.text.Trim();
        if (characterName.IsNullOrEmpty()) // empty name
        {
            UI.ShowMessageBoxST("EmptyCharacterName");
            return;
        }
        if (characterName.Length < 2) // too short name
        {
            UI.ShowMessageBoxST("TooShortCharacterName");
            return;
        }

        if (!IsValidInput(characterName)) // invalid character
        {
            UI.ShowMessageBoxST("InvalidCharacterName");
            return;
        }

        if (Def.ngWordDefinition.HasNgWordInNickname(characterName))
        {
            OverlayIconManager.Instance.ShowSimpleNoticeST("IncludeProhibittedWord");
            return;
        }

        LayeredAvatar avatar = _avatarContext.GetAvatar(0);

        // Collects the worn ids that are also in the initial-select list, in that list's order.
        // The avatar's full costume list is sent alongside them.
        List<string> costumeIds = new List<string>();
        var curAvatarCostumeMap = GetCurAvatarCostumeMap();
        for (int i = 0; i < Def.costumeDefinition.initSelectDresses.Count; i++)
        {
            var costumeId = Def.costumeDefinition.initSelectDresses[i];
            if (AlreadySetCostume(costumeId, curAvatarCostumeMap))
            {
                costumeIds.Add(costumeId);
            }
        }
        List<CostumeInfo> costumeInfoList = avatar.GetCostumeList();

        // Input is unblocked only inside the CharacterSelect reply callback.
        UI.BlockInput();
        new Packet.CharacterCreate(characterName, selectedGender.ToString(), costumeIds, costumeInfoList).Send(
            (cr) =>
            {
                // After creation, the avatar becomes the main avatar for this gender, and the new
                // character is then selected.
                MonoSingleton<AvatarManager>.instance.SetMainAvatar(selectedGender, avatar);

                new Packet.CharacterSelect(cr.character).Send(
                    (csr) =>
                    {
                        UI.UnblockInput();
                        LoginPanel.MoveToMain();
                    });
            });
    }

    public void OnInputTextChanged(string currentString)
    {
        // Cuts the text to the limit; for example, with a limit of 8, typing 9 characters keeps 8.
        // The label then shows "length/limit".
        if (currentString.Length > Def.generalDefinition.characterNameLengthLimit)
        {
            currentString = currentString.Substring(0, Def.generalDefinition.characterNameLengthLimit);
            _inputCharacterName.text = currentString;
        }

        _inputLengthText.text = $"{currentString.Length}/{Def.generalDefinition.characterNameLengthLimit}";
    }

    private bool IsValidInput(string text)
    {
        return InputNameValidator.IsAllowedString(text);
    }
}
