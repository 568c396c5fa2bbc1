/*
 * Plays the outro for a cleared single-mode stage and then hands out its rewards through a
 * clickable shopping bag. Init stores the rewards, selects the outro NPC action and hides the
 * navigation UI. After the NPC animation, a bag is spawned from the object pool and clicking it
 * opens the reward panel. Closing the reward panel opens the bag, reveals the UI and, on the
 * chapter's last NPC, first shows the chapter-clear panel. The bag is returned to the pool when
 * the panel finishes disappearing.
 */
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class SingleModeStageOutroPanel : SingleModeStagePanelBase
{
	[SerializeField]
	Transform _shoppingBagRoot;

	[SerializeField]
	GameObject _uiObj;

	ShoppingBag _shoppingBag;
	List<CReward> rewards;
	bool appearing;

	public SingleModeStageOutroPanel()
	{
		_showStatusBar = false;
	}

    public override bool OnHardwareBack(System.Action action = null)
    {
        // Back presses are swallowed: returns true without calling the base handler.
        return true;
    }

    protected override void OnDisappearFinish()
    {
        base.OnDisappearFinish();

        if (_shoppingBag != null)
        {
            ObjectPool.Unspawn(_shoppingBag.gameObject);
        }
    }

    /// <summary>
    /// The base lazy-load steps run only when the panel is appearing; otherwise both coroutines
    /// finish without doing anything.
    /// </summary>
    protected override IEnumerator InitLazyLoad(bool appearing)
    {
        this.appearing = appearing;

        if (appearing)
        {
            yield return base.InitLazyLoad(appearing);
        }
    }

    protected override IEnumerator OnLazyLoadDone()
    {
        if (appearing)
        {
            yield return base.OnLazyLoadDone();
        }
    }

    public void Init(SingleModeStagePrototype stage, List<CReward> rewards, int chapterIdx, int npcIdx, int stageNum)
    {
        base.Init(stage, chapterIdx, npcIdx, stageNum);

        npcAction = Def.npcDefinition.npcActions[stage.npcAction.outro];
        this.rewards = rewards;

        _uiObj.SetActive(false);
    }

	protected override IEnumerator _ProcessNpcAni()
	{
        UIHelper.ClearChildren(_shoppingBagRoot);

		yield return base._ProcessNpcAni ();

		// The bag is parented under _shoppingBagRoot, which is cleared before the animation so
		// only one bag exists.
		_shoppingBag = ObjectPool.SpawnFromAssetBundleTo("WorldtourOutroBox", _shoppingBagRoot).GetComponent<ShoppingBag>();
		_shoppingBag.SetState(ShoppingBag.State.Enable);
		_shoppingBag.SetClickable(true);
		_shoppingBag.onClickHandler = () =>
		{
            UI.Appear<SimpleRewardGetPanel>(p =>
			{
				p.Init(rewards, RewardFromType.SingleOutro);
			}, p =>
			{
                var nextNpcIdx = npcIdx + 1;
                // If the next NPC index passes the chapter's npcCnt, this was the chapter's last
                // NPC, and the chapter-clear panel shows before the UI is revealed.
                if (nextNpcIdx > Def.singleModeDefinition.chapters[chapterIdx].npcCnt)
                {
                    UI.Appear<ChapterClearPanel>(pp =>
                    {
                        pp.Init(chapterIdx);
                    }, pp =>
                    {
                        _uiObj.SetActive(true);
                        _shoppingBag.SetState(ShoppingBag.State.Opened);
                        // Once opened, the bag stops accepting clicks, so the reward panel can
                        // only be opened once.
                        _shoppingBag.SetClickable(false);
                    });
                }
                else
                {
                    _uiObj.SetActive(true);
                    _shoppingBag.SetState(ShoppingBag.State.Opened);
                    _shoppingBag.SetClickable(false);

                    int pk = CSingleModeDefinition.GetStagePK(this.chapterIdx, this.npcIdx, this.stageNum);
                    // A notice about male character creation appears only for female characters,
                    // on the stage whose key equals maleAvailableStageNum.
                    if (pk == Def.generalDefinition.maleAvailableStageNum && GameData.Character.gender == Gender.w)
                    {
                        UI.Appear<MaleCreationAvailableDialog>(null);
                    }
                }
            });
        };
	}

    public void OnClickSelectStage()
    {
        UI.DisappearTo<SingleModePanel>();
    }

    public void OnClickNextStage()
    {
        // The next stage is always stage 1 of the next NPC. Past the chapter's last NPC it wraps
        // to NPC 1 of the next chapter; for example, with npcCnt 5 and npcIdx 5 it goes to chapter
        // + 1, NPC 1, stage 1.
        int nextStageNum = 1;
        int nextNcpIdx = npcIdx + 1;
        bool nextChapter = false;

        if (nextNcpIdx > Def.singleModeDefinition.chapters[chapterIdx].npcCnt)
        {
            nextNcpIdx = 1;
            nextChapter = true;
        }

        int nextChapterIdx = nextChapter ? chapterIdx + 1 : chapterIdx;
        // If the chapter map has no entry for the target chapter, a final-stage notice is shown
        // instead of navigating.
        bool isFinalStage = !Def.singleModeDefinition.chapters.ContainsKey(nextChapterIdx);

        if (isFinalStage)
        {
            UI.ShowMessageBoxST("FinalStageNoti");
        }
        else
        {
            UI.DisappearTo<SingleModePanel>(p =>
            {
                p.SetReservedNextStage(nextChapterIdx, nextNcpIdx, nextStageNum);
            });
        }
    }

    public bool CheckUnPackShoppingBag()
    {
        // True once the bag has been opened, because _uiObj is only activated after the rewards
        // are shown.
        return _uiObj.activeInHierarchy;
    }
}
