/*
 * Runs the contest lobby screen. It shows the player's contest currency, best rank, rank reward
 * boxes and a bonus box, plus a row of showcase avatars and a countdown to the contest's end.
 * Opening or returning to the panel runs LoadCurrentContestInfo, which reads the account's contest
 * record and sets the box states. StartAvatarLoading then builds and places the avatars, and
 * InitTimers starts the countdown. Claiming a box sends a packet and updates the box states from
 * the response. When the contest hour rolls over and no earlier reward is waiting,
 * RenewContestInfo reloads everything behind a fading cover.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;
using Packet;

public class ContestMainPanel : PanelContext, IAvatarVisibleControllable
{
    /// <summary>
    /// One holder per avatar entry in the current directing. StartAvatarLoading clears and rebuilds
    /// this list each time it runs.
    /// </summary>
    private List<AvatarDataHolder> avatarDataHolders = new List<AvatarDataHolder>();
    private int AVATAR_COUNT = 3;
    [SerializeField] private AvatarContext _avatarContext = null;
    [SerializeField] private RemainTimeCounter _labelRemainTime = null;
    [SerializeField] private Text _contestConceptText = null;
    [SerializeField] private UGUIShowFadeTween _disableRect;
    [SerializeField] private Text _textMaxRank = null;
    [SerializeField] private ContestRankingBoxContext[] _rankingBoxContexts = null;
    [SerializeField] private ContestRankingBoxContext _bonusBoxContext = null;
    [SerializeField] private Text[] _bonusRewardGemAmt = null;
    [SerializeField] private Text _contestMoney = null;
    [SerializeField] private Transform _camRoot;
    [SerializeField] private GameObject _dialogBonusBox;
    [SerializeField] private Button _popupRecvBtn;
    [SerializeField] private GameObject _popupBoxNotOpened;
    [SerializeField] private GameObject _popupBoxOpened;

    /// <summary>
    /// Set to 1 while the bonus box popup is open and 0 when it is closed. OnHardwareBack reads it
    /// so that the first back press closes the popup rather than the panel.
    /// </summary>
    private int dialogState = 0;

    private CContestInfo currentContestInfo;
    /// <summary>
    /// The applied time from the last contest record loaded. CanRenewContest measures elapsed time
    /// from it.
    /// </summary>
    private DateTime currentAppliedDtm;

    /// <summary>
    /// The number of rank reward boxes. Box index i stands for rank RANK_COUNT - i, so box 0 is
    /// rank 3 and box 2 is rank 1.
    /// </summary>
    private readonly int RANK_COUNT = 3;

    private const string rankRewardGettable = "RankRewardGettable";

    public System.Action<DateTime> loadContestInfoHandler;

    public bool isTutorialMode = false;

    /// <summary>
    /// True when the account still has an unclaimed reward from an earlier contest. While it is
    /// set, the prepare button is blocked and the back button shows a reminder first.
    /// </summary>
    private bool isPreviousMode = false;

    public override bool IsLogicalMasterPanel()
    {
        return true;
    }

    protected override void OnAppearStart()
    {
        base.OnAppearStart();
        isTutorialMode = false;

        _disableRect.gameObject.SetActive(true);
        _disableRect.HideImmediate();

        _dialogBonusBox.SetActive(false);
        dialogState = 0;

        // Only the currency label is refreshed here. Contest data and avatars are loaded by
        // InitLazyLoad.
        RefreshList();
    }

    protected override void OnAppearFinish()
    {
        base.OnAppearFinish();
        TurnoffOverlayIfNeeded();
    }

    protected override void OnCovered(bool keepActivity)
    {
        base.OnCovered(keepActivity);
        if (!keepActivity)
        {
            // Avatars, the reward marker and the timer are shut off only when the covering panel
            // does not keep this one active.
            SetAvatarVisible(false);
            TurnoffOverlayIfNeeded();
            _labelRemainTime.SetDisable();
        }
    }

    protected override void OnUncoverStart(bool fromOpaqueFullScreen)
    {
        base.OnUncoverStart(fromOpaqueFullScreen);
        isTutorialMode = false;
        SetAvatarVisible(true);
    }

    protected override void OnUncoverFinish(bool fromOpaqueFullScreen)
    {
        base.OnUncoverFinish(fromOpaqueFullScreen);
        // After returning from an opaque full-screen panel, only the marker is cleaned up. After
        // returning from any other cover, the contest may have rolled over in the meantime, so it
        // is checked for renewal.
        RefreshList();
        if (fromOpaqueFullScreen)
        {
            TurnoffOverlayIfNeeded();
        }
        if (!fromOpaqueFullScreen)
        {
            CheckAndRenewContest();
        }
    }

    private void RefreshList()
    {
        _contestMoney.text = ST.GetDigitGroupingNumber(GameData.Account.ctMoney);
    }

    protected override void OnDisappearFinish()
    {
        base.OnDisappearFinish();
        _avatarContext.RemoveAvatarAll();

        OverlayIconManager.Instance.RemoveAllMarkersInPanel(this);
    }

    protected override void OnUncoverWithModal(PanelContext parentModalContext)
    {
        base.OnUncoverWithModal(parentModalContext);
    }

    /// <summary>
    /// Reward markers are hidden while any tutorial is running, so they cannot appear over tutorial
    /// guidance.
    /// </summary>
    private void TurnoffOverlayIfNeeded()
    {
        if (TutorialManager.Instance.CurrentRunningTutorial != null)
        {
            SetOverlayRankRewardGettable(false);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        _avatarContext.Init();
        // Contest loads are routed to ContestGameData so that it follows each applied time this
        // panel reads. InitLazyLoad depends on this, because the load can change the current
        // taste-catch key.
        loadContestInfoHandler = Singleton<ContestGameData>.instance.LoadCurrentContestInfo;

        // Every box starts locked until LoadCurrentContestInfo sets the real states.
        for (int i = 0; i < _rankingBoxContexts.Length; i++)
        {
            _rankingBoxContexts[i].SetState(ContestRankingBoxContext.BoxType.Locked);
        }
        _bonusBoxContext.SetState(ContestRankingBoxContext.BoxType.Locked);
    }

    public void OnClickBagReward()
    {
        bool exists = false;
        // The claim goes ahead only if at least one rank box is claimable (Normal). The loop stops
        // at the first one it finds.
        foreach (var i in _rankingBoxContexts)
        {
            exists |= (i.GetState() == ContestRankingBoxContext.BoxType.Normal);
            if (exists) break;
        }
        if (exists == false) return;

        // The marker is removed before the request is sent, so it does not stay visible while the
        // reward panel is open.
        SetOverlayRankRewardGettable(false);

        new Packet.ContestMaxRankRewardGet().Send(r2 => {
            UI.Appear<SimpleRewardGetPanel>(p =>  {
                p.Init(r2.rewards, RewardFromType.ContestMaxRank);
            }, p => {
                // If the bonus box can still be claimed, its popup is opened next, chaining the
                // two claims together.
                if (_bonusBoxContext.GetState() == ContestRankingBoxContext.BoxType.Normal)
                {
                    OnClickBonusShoppingBag();
                }
            }, p => {
                foreach (var v in r2.rewardGetRank)
                {
                    // Each rank in the response maps back to its box index, so rank 3 becomes box
                    // 0 and rank 1 becomes box 2.
                    var index = RANK_COUNT - v;
                    _rankingBoxContexts[index].SetState(ContestRankingBoxContext.BoxType.Opened);
                }
            }, true);
        });
    }

    public void OnClickBonusShoppingBag()
    {
        var state = _bonusBoxContext.GetState();
        // The popup opens only for a claimable bonus box. Locked and opened boxes ignore the tap.
        if (state != ContestRankingBoxContext.BoxType.Normal) return;

        UpdateBonusBoxPopupUI(false);

        dialogState = 1;
        _dialogBonusBox.SetActive(true);
    }

    public void OnClickBonusBagOpenConfirm()
    {
        new Packet.BonusBoxContestRewardGet().Send(r2 => {
            UI.Appear<SimpleRewardGetPanel>(p => {
                p.Init(r2.rewards, RewardFromType.ContestBonusBox);
            }, null, p => {
                _bonusBoxContext.SetState(ContestRankingBoxContext.BoxType.Opened);
                UpdateBonusBoxPopupUI(true);
            }, true);
        });
    }

    private void UpdateBonusBoxPopupUI(bool isOpened)
    {
        _popupBoxNotOpened.SetActive(!isOpened);
        _popupBoxOpened.SetActive(isOpened);
        _popupRecvBtn.interactable = !isOpened;
    }

    private void CheckAndRenewContest()
    {
        if (CanRenewContest(currentAppliedDtm))
        {
            StartCoroutine(RenewContestInfo());
        }
    }

    private void InitTimers()
    {
        if (isTutorialMode)
        {
            _labelRemainTime.gameObject.SetActive(false);
        }
        else
        {
            _labelRemainTime.gameObject.SetActive(true);
            // Counts down to the contest expiry time. When the countdown ends, the label shows the
            // end text and the panel tries to renew right away.
            _labelRemainTime.Init(Singleton<ContestGameData>.instance.ContestExpireDtm,
                (span, t) =>
                {
                    t.text = ST.GetFormattedRemainTime(span, "00:00");
                }, t =>
                {
                    t.text = ST.Get("contestEnd");
                    CheckAndRenewContest();
                });
        }
    }

    private IEnumerator RenewContestInfo(bool reloadContestInfo = true)
    {
        // The cover is faded in only if it is not already showing, so a renewal never starts a
        // second fade.
        if (!_disableRect.isActiveAndEnabled)
        {
            yield return _disableRect.Show();
        }

        // InitLazyLoad passes false because it has already loaded the contest info just before
        // this call.
        if (reloadContestInfo)
        {
            LoadCurrentContestInfo();
        }
        yield return StartAvatarLoading();

        InitTimers();

        yield return _disableRect.Hide();
    }

    private bool CanRenewContest(DateTime appliedDtm)
    {
        // Renewal is measured from the start of the applied hour. For example, an applied time of
        // 10:45 trims to 10:00, so renewal is allowed from 11:00 on, but only if no unclaimed
        // reward from an earlier contest remains.
        DateTime appliedHour = appliedDtm.TrimDate(ExtensionMethods.DateTimePrecision.Hour);

        if ((Util.SyncUtcNow - appliedHour).TotalMinutes >= 60 && !GameData.Account.contestInfo.IsPreviousNotReceivedRewardExists())
        {
            return true;
        }
        return false;
    }

    private void LoadCurrentContestInfo()
    {
        currentContestInfo = GameData.Account.GetCurrentCotestInfo();
        isPreviousMode = currentContestInfo.IsPreviousNotReceivedRewardExists();
        currentAppliedDtm = currentContestInfo.appliedDtm;
        // Passes the applied time to the bound handler, which may change ContestGameData's current
        // theme and prototype. Those are read in the lines below.
        loadContestInfoHandler.CallIfNotNull(currentAppliedDtm);

        _contestConceptText.text = ST.GetContestTitle(Singleton<ContestGameData>.instance.Proto.titleTC);

        int myRank = currentContestInfo.maxRank;
        // A max rank of -1 means no rank has been recorded. The rank is then set to the final user
        // count, so any count above RANK_COUNT leaves every rank box locked.
        if (myRank == -1)
        {
            myRank = Def.contestDefinition.finalUserCnt;
            _textMaxRank.text = string.Format(ST.Get("formatContestMyMaxRankNone"));
        }
        else
        {
            _textMaxRank.text = string.Format(ST.Get("formatContestMyMaxRank"), myRank.ToString());
        }

        bool overlay = false;
        for (int i = 0; i < RANK_COUNT; i++)
        {
            var state = ContestRankingBoxContext.BoxType.Locked;
            // Box i is claimable when the best rank reaches its rank. For myRank 2, RANK_COUNT -
            // myRank is 1, so boxes 0 and 1 (ranks 3 and 2) become Normal and box 2 stays Locked.
            // For myRank 1, all three become Normal. An already received reward always shows as
            // Opened.
            if (currentContestInfo.IsRewardAlreadyReceived(RANK_COUNT - i))
            {
                state = ContestRankingBoxContext.BoxType.Opened;
            }
            else if (i <= (RANK_COUNT - myRank))
            {
                state = ContestRankingBoxContext.BoxType.Normal;
                overlay = true;
            }
            _rankingBoxContexts[i].SetState(state);
        }
        SetOverlayRankRewardGettable(overlay);
        
        UpdateBonusBoxUI(myRank);

        _bgName = Singleton<ContestGameData>.instance.Proto.bg;
        InitBackground();
    }

    private void UpdateBonusBoxUI(int myRank)
    {
        var state = ContestRankingBoxContext.BoxType.Locked;
        // The received flag is read from the account's contest record directly, not from
        // currentContestInfo. Any best rank of RANK_COUNT or better makes the box claimable.
        if (GameData.Account.contestInfo.getBonusReward == true)
        {
            state = ContestRankingBoxContext.BoxType.Opened;
        }
        else if (myRank <= RANK_COUNT)
        {
            state = ContestRankingBoxContext.BoxType.Normal;
        }

        foreach (var i in _bonusRewardGemAmt)
        {
            // Every cost label shows the configured open cost with a leading minus sign.
            i.text = "- " + Def.contestDefinition.bonusBoxOpen;
        }

        _bonusBoxContext.SetState(state);
    }

    private IEnumerator StartAvatarLoading()
    {
        string theme = Singleton<ContestGameData>.instance.CurrentTasteCatchKey;
        string directingKey = Singleton<ContestGameData>.instance.Proto.directing;         
        AvatarUiDirectingPrototype directing = Def.avatarUiDirecting.directing[directingKey];

        avatarDataHolders.Clear();

        for (int i = 0; i < directing.avatarData.Length; i++)
        {
            // Each avatar's costume data is a text asset named after the theme and a two-digit
            // index, for example "theme_01" for slot 1.
            TextAsset ta = ABManager.LoadAsset(string.Format("{0}_{1:00}", theme, i), typeof(TextAsset)) as TextAsset;
            NPCCostumeInfo npc = JsonMapper.Deserialize<NPCCostumeInfo>(ta.text);

            List<NPCCostumePrototype> deleteList = new List<NPCCostumePrototype>();
            Dictionary<string, GameObject> assetMap = new Dictionary<string, GameObject>();
            for (int j = 0; j < npc.parts.Count; j++)
            {
                // Only parts named hnl, hnr and sb are inspected here. Every other part is kept as
                // it is.
                if (npc.parts[j].partName != "hnl" && npc.parts[j].partName != "hnr" && npc.parts[j].partName != "sb")
                    continue;

                // The fbx for this asset was already loaded for an earlier part, so the cached
                // prefab is checked instead of loading it again.
                if (assetMap.ContainsKey(npc.parts[j].assetName))
                {
                    Transform part = assetMap[npc.parts[j].assetName].transform.Find(npc.parts[j].partName);
                    if (part != null && part.GetComponent<LimitHandAndArmInfo>() != null)
                        deleteList.Add(npc.parts[j]);
                    continue;
                }
                
                string abName = ABManager.FindAssetBundleNameForAvatarFbx(npc.parts[j].assetName);
                if (abName.IsNullOrEmpty())
                    continue;

                ABManager.ABLoadAssetBundleOperation abLoadOp = ABManager.LoadAssetBundleAsync(abName);
                // Waits one frame at a time until the bundle, and then the asset, has finished
                // loading.
                while (!abLoadOp.isDone)
                    yield return 0;

                ABManager.ABLoadAssetOperation asLoadOp = ABManager.LoadAssetAsync(abName, npc.parts[j].assetName + ".fbx", null);
                while (!asLoadOp.isDone)
                    yield return 0;

                GameObject prefab = asLoadOp.asset as GameObject;
                if (prefab != null)
                {
                    assetMap.Add(npc.parts[j].assetName, prefab);

                    Transform part = prefab.transform.Find(npc.parts[j].partName);
                    // A part whose child in the model carries LimitHandAndArmInfo is dropped from
                    // the costume.
                    if (part != null && part.GetComponent<LimitHandAndArmInfo>() != null)
                        deleteList.Add(npc.parts[j]);
                }   
            }

            // Removals are made after the scan, so the index-based loop above never skips a part.
            for (int j = 0; j < deleteList.Count; j++)
            {
                npc.parts.Remove(deleteList[j]);
            }

            avatarDataHolders.Add(AvatarDataHolder.Make(npc));
        }

        // Any previous avatars are removed before the new set is added, so renewing does not stack
        // avatars.
        _avatarContext.RemoveAvatarAll();
        yield return _avatarContext.AddAvatar(avatarDataHolders);
        OnAvatarLoadDone(_avatarContext);
    }

    private void OnAvatarLoadDone(AvatarContext _avatarContext, Action callback = null)
    {
        string directingKey = Singleton<ContestGameData>.instance.Proto.directing;
        AvatarUiDirectingPrototype directing = Def.avatarUiDirecting.directing[directingKey];

        int count = _avatarContext.GetCount();
        for (int i = 0; i < count; i++)
        {
            LayeredAvatar avatar = _avatarContext.GetAvatar(i);
            // Avatars and directing entries are paired by index, in the order StartAvatarLoading
            // built the holders.
            AvatarUIAvatarDirectingPrototype ad = directing.avatarData[i];

            NpcAniPrototype ani = Def.npcDefinition.npcAnis[ad.ani];
            AnimationClipHolder acHolder = null;
            Dictionary<string, EmotionAnimationClipInfo> eaList = null;
            ani.GetAnimSequence(out acHolder, ref eaList);
            avatar.EmotionAnimationController.Init(acHolder.animationClips[0], eaList);

            int aniCnt = ani.GetAniCnt();
            List<string> aniSeq = new List<string>();
            for (int j = 0; j < aniCnt; j++)
            {
                // The sequence names run action0, action1 and so on, one name for each animation
                // in the prototype.
                aniSeq.Add(string.Format("action{0}", j));
            }
            avatar.EmotionAnimationController.PlaySeq(aniSeq, ani.type, 0.5f);

            avatar.transform.localPosition = ad.GetPos();
            avatar.transform.localEulerAngles = ad.GetRot();

            avatar.ResetJiggleBones();
            if (ad.blockEye)
            {
                // When blockEye is set, look-at IK is turned on and locked, so other code cannot
                // switch it off.
                avatar.IKLookAt = true;
                avatar.IKLookAtChangeLock = true;
            }
        }

        _avatarContext.avatarCamera.transform.localPosition = directing.cam.GetPos();
        _avatarContext.avatarCamera.transform.localEulerAngles = directing.cam.GetRot();

        // The camera root's rotation is reset, so the spin in Update always starts from zero.
        _camRoot.transform.localEulerAngles = Vector3.zero;
        callback.CallIfNotNull();
    }

    protected override IEnumerator InitLazyLoad(bool appearing)
    {
        // The taste-catch key is read before loading, because the load can change it. A changed
        // key means the avatars on screen belong to the old theme.
        string orgTcKey = Singleton<ContestGameData>.instance.CurrentTasteCatchKey;

        LoadCurrentContestInfo();
        bool needToUpdateAvatar = (orgTcKey != Singleton<ContestGameData>.instance.CurrentTasteCatchKey);

        // On first appearance, the avatars are always built. On a later return, they are rebuilt
        // only if the theme changed, and otherwise the existing ones are just shown again.
        if (appearing)
        {
            yield return StartAvatarLoading();
        }        
        else if (needToUpdateAvatar)
        {
            yield return RenewContestInfo(false);
        }
        else
        {
            SetAvatarVisible(true);
        }

        InitTimers();
    }

    public void SetAvatarVisible(bool isVisible)
    {
        _avatarContext.SetAllAvatarVisible(isVisible);
    }

    public void OnClickPrepareBtn()
    {
        // A pending reward from an earlier contest must be claimed before preparing for a new
        // contest.
        if (isPreviousMode)
        {
            // 이전 대회 보상 수령 안내
            UI.ShowMessageBoxST("NotReceivedContestReward");
            return;
        }

        // The player's costume is cleared, keeping face and skin colour, before the bag panel
        // opens.
        AvatarManager.GameAvatar.ResetCostumeKeepFaceAndSkinColor();

        UI.Appear<ContestMyBagPanel>(p => p.Init(AvatarManager.GameAvatar));
    }

    void DisappearToMain()
    {
        UI.DisappearTo<MainMenuPanel>();
    }

    public override void InitBackground()
    {
        base.InitBackground();

        if (_bg == null) return;

        if (_bg.transform.Find("bg") != null)
        {
            // The background image is resized to a fixed 1920 by 1920 square, and its blur layer
            // is turned off.
            _bg.transform.Find("bg").GetComponent<RectTransform>().sizeDelta = new Vector2(1920f, 1920f);
        }
        if (_bg.transform.Find("blur") != null)
        {
            _bg.transform.Find("blur").gameObject.SetActive(false);
        }
    }

    public override bool OnHardwareBack(Action action = null)
    {
        // An open bonus popup takes the first back press. Every path returns true, so the press is
        // always consumed here.
        if (dialogState == 1)
        {
            dialogState = 0;
            _dialogBonusBox.SetActive(false);
            return true;
        }

        if (isPreviousMode)
        {
            // 이전 대회 보상 수령 안내
            UI.ShowMessageBoxST("NotReceivedShoppingbag", () =>
            {
                UI.Disappear(this);
            }, true);
            return true;
        }
        
        UI.Disappear(this);
        return true;
    }

    private void SetOverlayRankRewardGettable(bool isGettable)
    {
        if (isGettable && TutorialManager.Instance.CurrentRunningTutorial == null)
        {
            // The marker is anchored to the middle rank box (index 1) and is never added while a
            // tutorial runs.
            OverlayIconManager.Instance.AddMarker(rankRewardGettable, OverlayIconType.remark, _rankingBoxContexts[1].transform);
        }
        else
        {
            OverlayIconManager.Instance.RemoveMarker(rankRewardGettable);
        }
    }
    void Update()
    {
        string directingKey = Singleton<ContestGameData>.instance.Proto.directing;
        AvatarUiDirectingPrototype directing = Def.avatarUiDirecting.directing[directingKey];

        // For a rotY directing, the camera root turns 36 degrees per second around the vertical
        // axis, a full turn every 10 seconds. The directing is looked up again every frame.
        if (directing.cam.aniType == AvatarUICamDirectingPrototype.AniType.rotY)
            _camRoot.Rotate(Vector3.up * 36f * Time.deltaTime);
    }
}
