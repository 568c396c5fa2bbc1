/*
 * Shows VIP grade progress and browsable per-level benefits. The current-grade section is redrawn
 * on Init and whenever the dialog is uncovered. The benefit section shows one level at a time,
 * tracked in _showingVipLevel and stepped by the prev and next buttons, with gift button states
 * derived from account data. The claim buttons validate locally, send a packet, show the rewards,
 * and hand the reward panel a callback that redraws the same level. VIP levels are 1-based, and
 * vipReward[level - 1] holds a level's data.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VipInfoDialog : ModalPanel
{
    [SerializeField]
    private Text _starVipGrade;

    [SerializeField]
    private Text _textCurrentGrade;

    [SerializeField]
    private Text _textNextGradeTip;

    [SerializeField]
    private Slider _slider;

    [SerializeField]
    private Text _sliderExp;

    [SerializeField]
    private Text _beneficialTitle;

    [SerializeField]
    private Text _beneficialCurrentDesc;

    [SerializeField]
    private Button _btnPrev;

    [SerializeField]
    private Button _btnNext;

    [SerializeField]
    private Text _achieveGiftTitle;

    [SerializeField]
    private Button _achieveGiftBtnPreview;

    [SerializeField]
    private Button _achieveGiftBtnRecv;

    [SerializeField]
    private Button _achieveGiftBtnCompleted;

    [SerializeField]
    private ListItemSource _achieveGifts;

    [SerializeField]
    private GameObject _achieveNoRewards;

    [SerializeField]
    private Text _dailyGiftTitle;

    [SerializeField]
    private Button _dailyGiftBtnRecv;

    [SerializeField]
    private Button _dailyGiftBtnCompleted;

    [SerializeField]
    private RemainTimeCounter _dailyGiftRemainTime;

    [SerializeField]
    private ListItemSource _dailyGifts;

    [SerializeField]
    private GameObject _dailyNoRewards;

    /// <summary>
    /// Kept within 1 to vipReward.Count by the prev and next guards.
    /// </summary>
    private int _showingVipLevel = 1;

    protected override void Awake()
    {
        base.Awake();

        _achieveGifts.Binder = (index, gameObject, dataObject) =>
        {
            var obj = gameObject as RewardListItemContext;
            obj.data = (RewardListItemContext.DataPrototype)dataObject;
        };

        _dailyGifts.Binder = (index, gameObject, dataObject) =>
        {
            var obj = gameObject as RewardListItemContext;
            obj.data = (RewardListItemContext.DataPrototype)dataObject;
        };
    }

    protected override void OnUncoverStart(bool fromOpaqueFullScreen)
    {
        base.OnUncoverStart(fromOpaqueFullScreen);
        // Redrawn on uncover so that returning from a panel opened on top picks up changed
        // VipLevel or vipExp.
        UpdateCurrentInfoUI(GameData.VipLevel);
    }

    protected override void OnUncoverWithModal(PanelContext parentModalContext)
    {
        base.OnUncoverWithModal(parentModalContext);
        UpdateCurrentInfoUI(GameData.VipLevel);
    }

    public void Init()
    {
        int currentVipLevel = GameData.VipLevel;

        UpdateCurrentInfoUI(currentVipLevel);
        UpdateBeneficialUI(currentVipLevel);
    }

    private void UpdateCurrentInfoUI(int vipLevel)
    {
        _starVipGrade.text = vipLevel.ToString();
        _textCurrentGrade.text = string.Format(ST.Get("formatCurrentVipGrade"), vipLevel);
        // vipReward[vipLevel] is the next level's entry, so its vipExp is the target. For example,
        // with 10 entries level 3 targets level 4's threshold, while level 10 uses the last entry
        // and hides the tip.
        bool isMax = vipLevel >= Def.membershipDefinition.vipReward.Count;
        int vipRequisiteExp = isMax ? Def.membershipDefinition.vipReward.Last().vipExp : Def.membershipDefinition.vipReward[vipLevel].vipExp;
        _textNextGradeTip.gameObject.SetActive(isMax == false);
        if (isMax == false)
        {
            // For example, a target of 500 with 320 exp shows 180 more needed for level 4.
            int diffExp = vipRequisiteExp - GameData.Account.vipExp;
            _textNextGradeTip.text = string.Format(ST.Get("formatNextVipTip"), diffExp, vipLevel + 1);
        }
        
        // Clamped so the display never exceeds the target. For example, target 500 with 620 exp
        // shows 500 / 500 and a full slider.
        int currentExp = Math.Min(vipRequisiteExp, GameData.Account.vipExp);
        _sliderExp.text = string.Format(ST.Get("formatWeeklyRewardExp"), currentExp, vipRequisiteExp);
        _slider.maxValue = vipRequisiteExp;
        _slider.value = currentExp;
    }

    private void UpdateBeneficialUI(int vipLevel)
    {
        // The account's real level, compared below against the level being shown.
        int currentVipLevel = GameData.VipLevel;

        _showingVipLevel = vipLevel;

        // Prev and next disable at levels 1 and vipReward.Count, matching the guards in their
        // click handlers.
        _btnPrev.interactable = (_showingVipLevel > 1);
        _btnNext.interactable = (_showingVipLevel < Def.membershipDefinition.vipReward.Count);

        _beneficialTitle.text = string.Format(ST.Get("formatVipBeneficialTitle"), vipLevel);

        var rewardInfo = Def.membershipDefinition.vipReward[vipLevel - 1];

        // Level 1 uses a four-argument description. Higher levels add lucky box refreshes and
        // discount, choosing the third format when autoPlay3 is set.
        if (vipLevel <= 1)
        {
            _beneficialCurrentDesc.text = string.Format(ST.Get("formatVipBeneficialDesc1"), rewardInfo.maxEnergy, rewardInfo.energyResetCnt, rewardInfo.pictorialStorageCnt, rewardInfo.clearCountResetCnt);
        }
        else
        {
            _beneficialCurrentDesc.text = string.Format(ST.Get(rewardInfo.autoPlay3 ? "formatVipBeneficialDesc3" : "formatVipBeneficialDesc2"), rewardInfo.maxEnergy, rewardInfo.energyResetCnt, rewardInfo.pictorialStorageCnt, rewardInfo.clearCountResetCnt, rewardInfo.luckyBoxFreeRefresh, rewardInfo.discount);
        }

        _achieveGiftTitle.text = string.Format(ST.Get("formatVipAchieveGiftTitle"), vipLevel);
        _achieveNoRewards.SetActive(rewardInfo.achieveRewards.IsNullOrEmpty());

        bool alreadyGet = GameData.Account.IsVipAchieveRewardAlreadyGet(vipLevel);
        if (rewardInfo.achieveRewards.IsNullOrEmpty())
        {
            // With no achievement rewards only a disabled receive button appears.
            _achieveGiftBtnPreview.gameObject.SetActive(false);
            _achieveGiftBtnRecv.gameObject.SetActive(true);
            _achieveGiftBtnCompleted.gameObject.SetActive(false);
            _achieveGiftBtnRecv.interactable = false;
        }
        else
        {
            // Preview shows for unreached levels, receive for reached unclaimed ones, and
            // completed for reached claimed ones. For example, current 3 viewing 5 shows preview.
            _achieveGiftBtnPreview.gameObject.SetActive(currentVipLevel < vipLevel);
            _achieveGiftBtnRecv.gameObject.SetActive(currentVipLevel >= vipLevel && !alreadyGet);
            _achieveGiftBtnCompleted.gameObject.SetActive(currentVipLevel >= vipLevel && alreadyGet);
            _achieveGiftBtnRecv.interactable = !alreadyGet;
        }

        _achieveGifts.Clear();
        if (!rewardInfo.achieveRewards.IsNullOrEmpty())
        {
            for (int i = 0; i < rewardInfo.achieveRewards.Count; ++i)
            {
                _achieveGifts.Add(new RewardListItemContext.DataPrototype(rewardInfo.achieveRewards[i], false, RewardFromType.VipAchieve, alreadyGet));
            }
        }

        _dailyGiftTitle.text = string.Format(ST.Get("formatVipDailyGiftTitle"), vipLevel);
        _dailyNoRewards.SetActive(rewardInfo.dailyRewards.IsNullOrEmpty());
        // gettable holds the negation of IsVipDailyRewardGettable, so completable is true only
        // when viewing the account's own level and that call returns false.
        bool gettable = (GameData.Account.IsVipDailyRewardGettable() == false);
        bool completable = (currentVipLevel == vipLevel && gettable);
        if (rewardInfo.dailyRewards.IsNullOrEmpty())
        {
            _dailyGiftBtnRecv.gameObject.SetActive(true);
            _dailyGiftBtnCompleted.gameObject.SetActive(false);
            _dailyGiftBtnRecv.interactable = false;
        }
        else
        {
            // Receive stays clickable even when shown for another level; OnClickDailyGiftRecv
            // rejects that case with a notice.
            _dailyGiftBtnRecv.gameObject.SetActive(completable == false);
            _dailyGiftBtnCompleted.gameObject.SetActive(completable);
            _dailyGiftBtnRecv.interactable = true;
        }

        _dailyGifts.Clear();
        if (!rewardInfo.dailyRewards.IsNullOrEmpty())
        {
            for (int i = 0; i < rewardInfo.dailyRewards.Count; ++i)
            {
                _dailyGifts.Add(new RewardListItemContext.DataPrototype(rewardInfo.dailyRewards[i], false, RewardFromType.VipDaily, completable));
            }
        }

        // The countdown appears only in the completed state.
        _dailyGiftRemainTime.gameObject.SetActive(completable);
        if (completable)
        {
            // Counts toward GetVipDailyRewardInitDtmUtc. At the end it shows 00:00 and redraws the
            // same level so the buttons reflect the new state.
            _dailyGiftRemainTime.Init(GameData.Account.GetVipDailyRewardInitDtmUtc(), (span, t) =>
            {
                t.text = ST.GetFormattedRemainTime(span, "00:00");
            }, endCountDownCallback: (t) =>
            {
                t.text = "00:00";
                UpdateBeneficialUI(vipLevel);
            });
        }
    }

    protected override void OnDisappearFinish()
    {
        base.OnDisappearFinish();

        // Both lists are emptied once hidden, and Init or navigation refills them.
        _achieveGifts.Clear();
        _dailyGifts.Clear();
    }

    public void OnClickCharge()
    {
        UI.Appear<AssetPurchaseDialog>(p => p.Init(type: RewardType.gem));
    }

    public void OnClickPrev()
    {
        if (_showingVipLevel <= 1)
        {
            return;
        }

        // The guard above keeps the shown level at 1 or more.
        UpdateBeneficialUI(_showingVipLevel - 1);
    }

    public void OnClickNext()
    {
        int maxLevel = Def.membershipDefinition.vipReward.Count;
        if (_showingVipLevel >= maxLevel)
        {
            return;
        }

        // The guard above keeps the shown level within the vipReward entries.
        UpdateBeneficialUI(_showingVipLevel + 1);
    }

    public void OnClickAchieveGiftPreview()
    {
        // The level is copied into a local before building the preview for that level's rewards.
        int showingVipLevel = _showingVipLevel;
        var rewardInfo = Def.membershipDefinition.vipReward[showingVipLevel - 1];
        UI.Appear<CostumePreviewPanel>(p => p.Init(rewardInfo.achieveRewards));
    }

    public void OnClickAchieveGiftRecv()
    {
        // Copied into a local so the reply callback redraws the level that was claimed even if the
        // user navigates meanwhile.
        int showingVipLevel = _showingVipLevel;
        int currentVipLevel = GameData.VipLevel;
        // Checks run in order: level reached, not already claimed, rewards present. The packet is
        // sent only when all three pass.
        if (showingVipLevel > currentVipLevel)
        {
            OverlayIconManager.Instance.ShowSimpleNoticeST("VipAchieveRewardNotSatisfied");
            return;
        }

        if (GameData.Account.IsVipAchieveRewardAlreadyGet(showingVipLevel))
        {
            OverlayIconManager.Instance.ShowSimpleNoticeST("VipAchieveRewardAlreadyReceived");
            return;
        }

        var rewardInfo = Def.membershipDefinition.vipReward[showingVipLevel - 1];
        if (rewardInfo.achieveRewards.IsNullOrEmpty())
        {
            OverlayIconManager.Instance.ShowSimpleNoticeST("VipAchieveRewardNotExists");
            return;
        }

        new Packet.VipAchieveRewardGet(showingVipLevel).Send(r =>
        {
            UI.Appear<SimpleRewardGetPanel>(p => p.Init(r.rewards, RewardFromType.VipAchieve, true), p => UpdateBeneficialUI(showingVipLevel));
        });
    }

    public void OnClickDailyGiftRecv()
    {
        int showingVipLevel = _showingVipLevel;
        int currentVipLevel = GameData.VipLevel;
        // Daily gifts can be claimed only while viewing exactly the account's current level.
        if (currentVipLevel != showingVipLevel)
        {
            OverlayIconManager.Instance.ShowSimpleNoticeST("VipDailyRewardNotMatchLevel");
            return;
        }

        if (GameData.Account.IsVipDailyRewardGettable() == false)
        {
            OverlayIconManager.Instance.ShowSimpleNoticeST("VipDailyRewardNotReceivable");
            return;
        }


        new Packet.VipDailyRewardGet().Send(r =>
        {
            UI.Appear<SimpleRewardGetPanel>(p => p.Init(r.rewards, RewardFromType.VipDaily, true), p => UpdateBeneficialUI(showingVipLevel));
        });
    }
}
