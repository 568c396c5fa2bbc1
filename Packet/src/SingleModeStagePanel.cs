/*
 * Shows the intro for a single-mode stage: on first appearance it plays the NPC story and then
 * fades in the stage UI with the start button. Init sets playStory, which lets the lazy-load steps
 * run. OnAppearFinish clears the flag, so later uncovers only refresh the star score. Each
 * character keeps the highest stage key whose story it has seen, and this controls whether the
 * skip button is offered. Starting the stage checks the five-clear limit and opens the costume
 * selection panel; otherwise it offers a clear-count recharge.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using UnityEngine.UI;

public class SingleModeStagePanel : SingleModeStagePanelBase
{
	[SerializeField]
	Text _labelTitle;

    [SerializeField]
    UIStageStars _scoreStars;

	[SerializeField]
	GameObject _uiObj;

    [SerializeField]
    public Button _btnBack;

    [SerializeField]
    public Button _btnSkip;

    [SerializeField]
    Text _mainTitleText;

	CanvasGroup _uiObjGroup;
	bool playStory;

    protected override void Awake()
	{
		base.Awake();

		_uiObjGroup = _uiObj.GetComponent<CanvasGroup>();
	}

	public override string GetPanelSpecificInfo ()
	{
		StringBuilder sb = new StringBuilder();

		sb.Append("stagePK=").Append(CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum));

		return sb.ToString();
	}

	public override void Init(SingleModeStagePrototype stage, int chapterIdx, int npcIdx, int stageNum)
	{
		base.Init(stage, chapterIdx, npcIdx, stageNum);

		npcAction = Def.npcDefinition.npcActions[stage.npcAction.main];
        NpcPrototype npc = Def.npcDefinition.npcs[stage.npc];
		_labelTitle.text = ST.GetNpcSubtitle(Def.npcDefinition.jobs[npc.job].subTitles[stageNum - 1]);

        _scoreStars.score = GameData.Character.GetSingleModeGetScore(chapterIdx, npcIdx, stageNum);

        _mainTitleText.text = ST.Get("FashionShowMyBag_Title_"+stage.mode);

		// Lets InitLazyLoad and OnLazyLoadDone run the story; OnAppearFinish resets this after the
		// first appearance.
		playStory = true;
	}

	protected override IEnumerator InitLazyLoad (bool appearing)
	{
		if (playStory)
		{
			_btnBack.gameObject.SetActive(true);
			_uiObj.SetActive(false);
            // Skip is offered if the stage already has a score, or if the stored story key for
            // this character is at least the current stage key.
            _btnSkip.gameObject.SetActive(_scoreStars.score > 0 ||
                !(UserPrefs.GetInt(string.Format("storyAlreadyShowStage:{0}", GameData.Character.id), 0) < CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum)));

            yield return base.InitLazyLoad (appearing);
		}
	}

	protected override IEnumerator OnLazyLoadDone ()
	{
		if (playStory)
		{
			yield return base.OnLazyLoadDone();
		}
	}

	protected override void OnUncoverFinish (bool fromOpaqueFullScreen)
	{
		base.OnUncoverFinish (fromOpaqueFullScreen);

		if (playStory)
		{
			UI.HideStatusBar();
		}
		else
		{
            // When returning to the panel without the story, only the star score is refreshed,
            // which picks up any new result.
            _scoreStars.score = GameData.Character.GetSingleModeGetScore(chapterIdx, npcIdx, stageNum);
		}
	}

	protected override void OnAppearFinish ()
	{
		base.OnAppearFinish ();

		playStory = false;
	}

    public override bool IsLogicalSubPanel()
    {
        return true;
    }

    protected override IEnumerator _ProcessNpcAni()
	{
		yield return base._ProcessNpcAni ();

        _btnBack.gameObject.SetActive(false);
        _uiObj.gameObject.SetActive(true);
        _btnSkip.gameObject.SetActive(false);

        // Clicks are blocked while the UI fades from alpha 0 to 1 over 0.5 seconds, and are
        // re-enabled in the completion callback.
        _uiObjGroup.blocksRaycasts = false;

        yield return Util.RollUp(this, 0.5f, 0f, 1f, v =>
		{
			_uiObjGroup.alpha = v;
		}, null, null, () =>
        {
            _uiObjGroup.blocksRaycasts = true;
        });

        UI.ShowStatusBar();

        int curPk = CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum);
        // The stored key only moves forward; replaying an earlier stage keeps the higher value.
        if (curPk > UserPrefs.GetInt(string.Format("storyAlreadyShowStage:{0}", GameData.Character.id), 0))
        {
            UserPrefs.SetInt(string.Format("storyAlreadyShowStage:{0}", GameData.Character.id), curPk);
        }
    }

    public void OnClickStart()
	{
        // Uses the same per-stage limit of five clears as the enter dialog. The avatar costume is
        // reset, keeping face and skin colour, before costume selection opens.
        if (5 - GameData.GetSingleModeStageClearCount(chapterIdx, npcIdx, stageNum) > 0)
        {
            AvatarManager.GameAvatar.ResetCostumeKeepFaceAndSkinColor();
            UI.Appear<FashionShowMyBagPanel>(p =>
			{
				p.Init(stage, chapterIdx, npcIdx, stageNum);
			});
		}
		else
		{
            UI.ShowMessageBoxST("NotEnoughSingleModeStageEnterCnt", () =>
			{
                ShowClearCountResetDlg();
            });
		}
	}

    private void ShowClearCountResetDlg()
    {
        int orgResetCnt = GameData.GetSingleModeStageClearCountResetCount(chapterIdx, npcIdx, stageNum);
        int maxResetCnt = GameData.MaxAutoClearChargeCnt;

        // Refused once the stage's reset count reaches the cap. Unlike the enter dialog, the
        // response callback only unblocks input and updates no labels.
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
                    new Packet.SingleModeClearCountCharge(chapterIdx, npcIdx, stageNum).Send(
                        (r) =>
                        {
                            UI.UnblockInput();
                        }, null);
                });
        });
    }
}
