/*
 * Shows the entry dialog for one single-mode stage and launches play, auto-clear or a clear-count
 * recharge from it. Init must run first: it resolves the stage prototype, fills the reward and
 * recommended-item lists, sets the title and recommendation labels, and refreshes the
 * remaining-clear label and auto-clear buttons. The enter, auto-clear and reset handlers all check
 * the same limit, MAX_AUTO_CLEAR_CNT minus the server-side clear count for the stage. Each network
 * request blocks input until its response arrives and then calls UpdateRemainClearCnt, so the
 * label and buttons match the new count. The dialog swaps between a normal view and a
 * recommended-items view.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SingleModeStageEnterDialog : ModalPanel
{
	[SerializeField]
	ListItemSource _rewardItems;

	[SerializeField]
    ListItemSource _recommendItems;

    [SerializeField]
    Text _labelChapterTitle1;

    [SerializeField]
    Text _labelChapterTitle2;

    [SerializeField]
    Text _labelRemainClearCnt;

    [SerializeField]
    Button _buttonAutoX1;

    [SerializeField]
    Button _buttonAutoX5;

    [SerializeField]
    Text _labelRecommendItemTitle;

    [SerializeField]
    Text _labelRecommendItemBtn;

    [SerializeField]
    GameObject _normalUI;

    [SerializeField]
    GameObject _recommandUI;

    [SerializeField]
    GameObject _emptyRecommendItemObj;

    [SerializeField]
    UIStageStars _score;

    [SerializeField]
    private GameObject _x2RewardObj;

    [SerializeField]
    private GameObject _x2RewardNotiObj;

    /// <summary>
    /// Set by Init and read again by OnUncoverStart, so the dialog must be initialised before it is
    /// uncovered.
    /// </summary>
    private SingleModeStagePrototype stage;
    private int chapterIdx;
    private int npcIdx;
    private int stageNum;
    /// <summary>
    /// Per-stage limit on clears. Remaining clears are always computed as this minus
    /// GameData.GetSingleModeStageClearCount; for example, 3 clears leaves 2.
    /// </summary>
    private int MAX_AUTO_CLEAR_CNT = 5;

    /// <summary>
    /// When true and the recommended view is closed, a back press with no action returns to
    /// ItemAcquisitionPathDialog instead of the default handling.
    /// </summary>
    private bool disapearToItemPath;

    public override bool OnHardwareBack(System.Action action = null)
    {
        // The first back press only closes the recommended view and returns true without calling
        // the base handler.
        if (_recommandUI.activeInHierarchy)
        {
            _normalUI.SetActive(true);
            _recommandUI.SetActive(false);

            return true;
        }
        else
        {
            if (action == null && (this.disapearToItemPath))
            {
                UI.DisappearTo<ItemAcquisitionPathDialog>();
                return true;
            }
            else
            {
                return base.OnHardwareBack(action);
            }
        }
    }

	protected override void Awake()
	{
		base.Awake ();

		// The binders turn each list entry into item data: rewards are CReward objects and
		// recommended items are string ids.
		_rewardItems.Binder = (int index, ListItemContext gameObject, object dataObject) =>
		{
			RewardListItemContext c = gameObject as RewardListItemContext;
			c.data = new RewardListItemContext.DataPrototype(dataObject as CReward, false, RewardFromType.Single, false, false);
		};

        _recommendItems.Binder = (int index, ListItemContext gameObject, object dataObject) =>
        {
            RecommendListItemContext c = gameObject as RecommendListItemContext;
            c.data = new CostumeListItemContext.DataPrototype(dataObject as string);
        };
	}

    public override bool IsLogicalSubPanel()
    {
        return true;
    }

    protected override void OnUncoverStart(bool fromOpaqueFullScreen)
    {
        base.OnUncoverStart(fromOpaqueFullScreen);

        // Rebuilds the recommended list each time the dialog is uncovered, using the same steps as
        // Init, so it reflects the current result of GetDesireAndRecommendItems.
        _recommendItems.Clear();
        _recommendItems.AddRange<string>(stage.GetDesireAndRecommendItems());
        _emptyRecommendItemObj.SetActive(_recommendItems.Count == 0);

    }

    public void Init(int chapterIdx, int npcIdx, int stageNum, bool disapearToItemPath = false)
	{
		this.chapterIdx = chapterIdx;
        this.npcIdx = npcIdx;
        this.stageNum = stageNum;
        this.disapearToItemPath = disapearToItemPath;

        // Later code dereferences stage without a null check, so these indices must name an
        // existing stage.
        this.stage = Def.singleModeDefinition.GetStageInfo(chapterIdx, npcIdx, stageNum);

        _normalUI.SetActive(true);
        _recommandUI.SetActive(true);

        _score.score = GameData.Character.GetSingleModeGetScore(chapterIdx, npcIdx, stageNum);
        // The x2 reward marker shows only when the stage has its full 3-star score.
        _x2RewardObj.SetActive(_score.score == 3);
        // The x2 notice shows once the "Single6" tutorial step is done.
        _x2RewardNotiObj.SetActive(GameData.Account.CheckTutorialDone("Single6"));

        ChapterPrototype cp = Def.singleModeDefinition.chapters[chapterIdx];

		_rewardItems.Clear ();
		// Only costume, design and material rewards are listed. Other reward types in
		// stage.rewards are skipped, and each listed entry keeps only its type and param.
		for (int i = 0; i < stage.rewards.Count; i++)
		{
			SingleModeRewardInfoPrototype srip = stage.rewards [i];
			if (srip.type == RewardType.costume || srip.type == RewardType.design || srip.type == RewardType.material)
			{
				CReward r = new CReward (srip.type);
				r.param = srip.param;

				_rewardItems.Add (r);
			}
		}

        _recommendItems.Clear();
        _recommendItems.AddRange<string>(stage.GetDesireAndRecommendItems());
        _emptyRecommendItemObj.SetActive(_recommendItems.Count == 0);

        NpcActionPrototype npcAction = Def.npcDefinition.npcActions[stage.npcAction.main];
        NpcPrototype npc = Def.npcDefinition.npcs[stage.npc];
        // Both title labels get the same text. subTitles is indexed with stageNum - 1 because
        // stage numbers start at 1, so stage 1 uses subTitles[0].
        _labelChapterTitle1.text = _labelChapterTitle2.text = string.Format(ST.Get("stageTitleFormat"), chapterIdx, npcIdx, stageNum, ST.GetNpcSubtitle(Def.npcDefinition.jobs[npc.job].subTitles[stageNum - 1]));

        // With no recommended items, the title and button use the "desired item" wording;
        // otherwise they use the "recommended item" wording. Both formats insert the NPC name for
        // this stage.
        _labelRecommendItemTitle.text = stage.recommendItems.IsNullOrEmpty() ? string.Format(ST.Get("SingleModeStageEnterDialog_DesiredItemFormat"), ST.GetNpcName(stage.npc, CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum))) : string.Format(ST.Get("SingleModeStageEnterDialog_RecommendItemFormat"), ST.GetNpcName(stage.npc, CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum)));
        _labelRecommendItemBtn.text = stage.recommendItems.IsNullOrEmpty() ? ST.Get("SingleModeStageEnterDialog_DesiredItem") : ST.Get("SingleModeStageEnterDialog_RecommendItem");



        UpdateRemainClearCnt();

        // Whatever came before, the dialog ends Init on the normal view.
        _normalUI.SetActive(true);
        _recommandUI.SetActive(false);

    }

    private void UpdateRemainClearCnt()
    {
        _labelRemainClearCnt.text = string.Format(ST.Get("remainStageClearCntFormat"), MAX_AUTO_CLEAR_CNT - GameData.GetSingleModeStageClearCount(chapterIdx, npcIdx, stageNum), MAX_AUTO_CLEAR_CNT);

        // Both auto-clear buttons are enabled only when at least one clear remains and the stage
        // has already been cleared once. The x5 button simply mirrors the x1 button.
        _buttonAutoX1.interactable = (MAX_AUTO_CLEAR_CNT - GameData.GetSingleModeStageClearCount(chapterIdx, npcIdx, stageNum) > 0 && GameData.Character.IsClearSingleModeStage(chapterIdx, npcIdx, stageNum));
        _buttonAutoX5.interactable = _buttonAutoX1.interactable;
    }

    public void OnClickEnter()
	{
        // With clears left, the stage panel opens for this stage. At zero, a message box offers
        // the recharge flow through its callback.
        if(MAX_AUTO_CLEAR_CNT - GameData.GetSingleModeStageClearCount(chapterIdx, npcIdx, stageNum) > 0)
		{
			SingleModeStagePrototype stage = Def.singleModeDefinition.GetStageInfo (chapterIdx, npcIdx, stageNum);
			UI.Appear<SingleModeStagePanel>(panel =>
			{
				panel.Init (stage, chapterIdx, npcIdx, stageNum);
			});
		}
		else
		{
            UI.ShowMessageBoxST("NotEnoughSingleModeStageEnterCnt", () =>
			{
                OnClickClearCountReset();
            });
		}
	}

    public void OnClickRecommand()
    {
        _normalUI.SetActive(false);
        _recommandUI.SetActive(true);
    }

    public void OnClickClearCountReset()
    {
        // Recharging is refused while any clears remain, so it is only offered once the count
        // reaches zero.
        int orgCnt = MAX_AUTO_CLEAR_CNT - GameData.GetSingleModeStageClearCount(chapterIdx, npcIdx, stageNum);
        if (orgCnt > 0)
        {
            UI.ShowMessageBoxST("CannotAutoClearCnt");
            return;
        }

        int orgResetCnt = GameData.GetSingleModeStageClearCountResetCount(chapterIdx, npcIdx, stageNum);
        int maxResetCnt = GameData.MaxAutoClearChargeCnt;
        // Each stage has its own reset count, capped by GameData.MaxAutoClearChargeCnt; for
        // example, with a cap of 2 and 2 resets used, the request is refused.
        if (orgResetCnt >= maxResetCnt)
        {
            UI.ShowMessageBoxST("AlreadyAutoClearChargeMax");
            return;
        }

        UI.Appear<SingleModeClearCountResetDialog>(p =>
        {
            p.Init(orgResetCnt, maxResetCnt,
                () =>
                {
                    UI.BlockInput();
                    // Sent only after the user confirms in the reset dialog. The response callback
                    // unblocks input and refreshes the remaining count and buttons.
                    new Packet.SingleModeClearCountCharge(chapterIdx, npcIdx, stageNum).Send(
                        (r) =>
                        {
                            UI.UnblockInput();
                            UpdateRemainClearCnt();

                        }, null);
                });
        });
    }

    public void OnClickAutoClear(int cnt)
	{
        // Multi-run auto-clear needs GameData.CanAutoPlay, and the message names the lowest
        // membership level that allows it. A single run skips this check.
        if (!GameData.CanAutoPlay && cnt > 1)
        {
            string title = ST.Get("titleAutoClearNotAvailable");
            string content = string.Format(ST.Get("textAutoClearNotAvailable"), Def.membershipDefinition.GetLeastAutoClearAvailableLevel());
            UI.ShowMessageBox(title, content, null, null, null, null);
        }
        else
        {
            // Asking for more runs than remain offers to run the remainder instead. For example,
            // cnt 5 with 2 left shows the notice, and OK calls DoAutoClear(2). The remainder is
            // recomputed when OK is pressed.
            if (cnt > (MAX_AUTO_CLEAR_CNT - GameData.GetSingleModeStageClearCount(chapterIdx, npcIdx, stageNum)))
            {
                UI.ShowMessageBox(ST.Get("titleAutoClearLessThen5TimesNoti"), string.Format(ST.Get("textAutoClearLessThen5TimesNoti"), MAX_AUTO_CLEAR_CNT - GameData.GetSingleModeStageClearCount(chapterIdx, npcIdx, stageNum)), ST.Get("buttonOK"), () => { DoAutoClear(MAX_AUTO_CLEAR_CNT - GameData.GetSingleModeStageClearCount(chapterIdx, npcIdx, stageNum)); }, ST.Get("buttonCancel"));
            }
            else
            {
                DoAutoClear(cnt);
            }
        }
    }

    private void DoAutoClear(int cnt)
    {
        // The energy cost is energyCostContest times the run count. If EnsureAssetEnough returns
        // false, nothing is sent and input is never blocked.
        if (!GameData.EnsureAssetEnough(RewardType.energy, Def.generalDefinition.energy.energyCostContest * cnt))
        {
            return;
        }

        UI.BlockInput();
        new Packet.SingleModeStageAutoClear(chapterIdx, npcIdx, stageNum, cnt).Send(
            (r) =>
            {
                UI.UnblockInput();

                // The response holds one reward list per run. Several runs show all of them in
                // AutoClearRewardDialog, while a single run shows only the first list in
                // SimpleRewardGetPanel. In both cases, closing the panel runs the material check
                // and then refreshes the clear count.
                if (cnt > 1)
                {
                    UI.Appear<AutoClearRewardDialog>(
                    p =>
                    {
                        p.Init(_labelChapterTitle1.text, r.rewards);
                    }, p =>
                    {
                        MaterialAcquisitionChecker.ShowIfNeeded(MergeRewardsById(r.rewards));

                        UpdateRemainClearCnt();
                    });
                }
                else
                {
                    UI.Appear<SimpleRewardGetPanel>(p =>
                    {
                        p.Init(r.rewards[0], RewardFromType.Single, true);
                    }, p =>
                    {
                        MaterialAcquisitionChecker.ShowIfNeeded(MergeRewardsById(r.rewards));

                        UpdateRemainClearCnt();
                    });
                }
            }, null);
        }

    /// <summary>
    /// Counts reward entries per material id across every run, ignoring other types, so each
    /// matching entry adds 1 whatever its amount. For example, two runs each holding one reward of
    /// the same material give that id a count of 2.
    /// </summary>
    private Dictionary<string,int> MergeRewardsById(List<List<CReward>> rewards)
    {
        Dictionary<string, int> rewardMap = new Dictionary<string,int>();

        foreach(var iter in rewards) {
            foreach(var reward in iter) {
                if(reward.type == RewardType.material) {
                    string matId = reward.GetMaterialId();
                    if(!rewardMap.ContainsKey(matId))
                    {
                        rewardMap[matId] = 0;
                    }
                    rewardMap[matId]++;
                }
            }
        }

        return rewardMap;
    }

    [ContextMenu("test")]
    public void test()
    {
        new Packet.SingleModeStageClear(chapterIdx, npcIdx, stageNum, 3, null, true).Send(
            d =>
            {
            }, null);
    }
}
