/*
 * Keeps the shown chapter, npc and stage in curChapterIdx, curNpcIdx and curStageNum, and ResetUI
 * redraws the title, star count, chapter arrows, stage buttons, star reward slots and phone from
 * them. Other code may reserve a chapter with a stage to enter, or with a star reward to preview,
 * before this panel loads. InitLazyLoad then switches to that chapter, and OnLazyLoadDone opens
 * the preview or enters the stage and clears the reservation. Entering a stage and claiming a star
 * reward both check GameData.Character first. They then open the next panel, sending a packet
 * first when the server must supply the rewards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// world tour map: the stages of one chapter, its star rewards and the npc request
public class SingleModePanel : PanelContext
{
	[SerializeField] SingleAvatarContext _singleAvatarContext;
	[SerializeField] Text _textChapterTitle;
	[SerializeField] Text _textStarCnt;
	[SerializeField] public GameObject _stageItems;          // one child a stage, NPC_STAGE_CNT per npc
	[SerializeField] Transform _starRewardItems;             // one child a star reward
	[SerializeField] GameObject _previewStarRewardObj;
	[SerializeField] Text _textPreviewStarReward;
	[SerializeField] public GameObject _phoneObj;
	[SerializeField] public GameObject _npcRequestTargetItem;
	[SerializeField] Text _textNpcRequest;
	[SerializeField] Button _btnPrevChapter;
	[SerializeField] Button _btnNextChapter;

	public int curChapterIdx;
	public int curNpcIdx;
	public int curStageNum;
	/// <summary>
	/// -1 means no reserved chapter. The two SetReserved methods set it, and the end of
	/// OnLazyLoadDone resets it.
	/// </summary>
	public int reservedChapterIdx = -1;

	/// <summary>
	/// The star reward to preview once loading ends, or -1 for none.
	/// </summary>
	private int reservedPreviewRewardIdx = -1;
	/// <summary>
	/// A value above 0 makes OnLazyLoadDone enter reservedChapterIdx, reservedNpcIdx and
	/// reservedStageNum.
	/// </summary>
	private int reservedNpcIdx;
	private int reservedStageNum;
	/// <summary>
	/// The index into the chapter's star rewards that the preview box shows, or -1 while it is
	/// closed.
	/// </summary>
	private int previewRewardIdx = -1;

	protected override void Awake()
	{
		base.Awake();
		_singleAvatarContext.Init(0);
	}

	protected override IEnumerator InitLazyLoad(bool appearing)
	{
		// Only a chapter above 0 counts as reserved, and it opens at its first npc's first stage.
		// Otherwise a first appearance jumps to the character's current chapter, npc and stage,
		// and a re-show keeps the previous ones.
		if (reservedChapterIdx > 0)
		{
			curChapterIdx = reservedChapterIdx;
			curNpcIdx = 1;
			curStageNum = 1;
		}
		else if (appearing)
		{
			curChapterIdx = GameData.Character.GetCurrentSingleModeChapterIdx();
			GameData.Character.GetCurrentSingleModeNpcIdxAndStageNum(out curNpcIdx, out curStageNum);
		}
		ResetUI();
		// Only a first appearance puts the avatar back in the character's own costumes.
		if (appearing)
			yield return RollBackOrgAvatar();
	}

	protected override IEnumerator OnLazyLoadDone()
	{
		// Opening the preview also dresses the avatar in the reward. The index is cleared so this
		// happens once per reservation.
		if (reservedPreviewRewardIdx >= 0)
		{
			OnClickPreviewStarReward(reservedPreviewRewardIdx);
			reservedPreviewRewardIdx = -1;
			yield return ShowStarDressAvatar();
		}
		// EnterStage still checks that the reserved stage is enterable. reservedNpcIdx is cleared
		// so the next load does not repeat the entry.
		if (reservedNpcIdx > 0)
		{
			EnterStage(reservedChapterIdx, reservedNpcIdx, reservedStageNum);
			reservedNpcIdx = 0;
		}
		// This is cleared last because EnterStage above reads reservedChapterIdx.
		reservedChapterIdx = -1;
	}

	public void SetReservedNextStage(int chapterIdx, int npcIdx, int stageNum)
	{
		reservedChapterIdx = chapterIdx;
		reservedNpcIdx = npcIdx;
		reservedStageNum = stageNum;
	}

	public void SetReservedChapterAndStarRewardPreview(int chapterIdx, int rewardIdx)
	{
		reservedChapterIdx = chapterIdx;
		reservedPreviewRewardIdx = rewardIdx;
	}

	public void ResetUI()
	{
		// Chapters are looked up by key, so curChapterIdx must be a key of both chapters and
		// starRewards.
		_textChapterTitle.text = ST.Get(Def.singleModeDefinition.chapters[curChapterIdx].title);
		_textStarCnt.text = GameData.Character.GetSingleModeTotalScoreInChapter(curChapterIdx).ToString();
		// The previous arrow depends only on the key existing. The next arrow also needs the first
		// stage of the next chapter's first npc to be enterable, and this keeps OnClickNextChapter
		// within reachable chapters.
		_btnPrevChapter.interactable = Def.singleModeDefinition.chapters.ContainsKey(curChapterIdx - 1);
		_btnNextChapter.interactable = Def.singleModeDefinition.chapters.ContainsKey(curChapterIdx + 1)
			&& GameData.Character.IsSingleModeStageEnterable(curChapterIdx + 1, 1, 1);

		// Stage children past npcCnt * NPC_STAGE_CNT are hidden, and the rest map npc-major. For
		// example, with NPC_STAGE_CNT 3, child 7 is npc 7 / 3 + 1 = 3, stage 7 % 3 + 1 = 2.
		var stageCnt = Def.singleModeDefinition.chapters[curChapterIdx].npcCnt * CSingleModeDefinition.NPC_STAGE_CNT;
		var stages = _stageItems.transform;
		for (int i = 0; i < stages.childCount; i++)
		{
			var stage = stages.GetChild(i);
			stage.gameObject.SetActive(i < stageCnt);
			if (i >= stageCnt)
				continue;
			var button = stage.GetComponent<Button>();
			// Children without a Button are only shown or hidden.
			if (button != null)
				button.interactable = GameData.Character.IsSingleModeStageEnterable(curChapterIdx,
					i / CSingleModeDefinition.NPC_STAGE_CNT + 1, i % CSingleModeDefinition.NPC_STAGE_CNT + 1);
		}

		var starRewards = Def.singleModeDefinition.starRewards[curChapterIdx].rewards;
		for (int i = 0; i < _starRewardItems.childCount; i++)
			_starRewardItems.GetChild(i).gameObject.SetActive(i < starRewards.Count);

		// The phone shows only when the chapter has an npc request. The request box and the reward
		// preview start closed on every redraw.
		var request = GameData.Character.GetNpcRequest(curChapterIdx);
		_phoneObj.SetActive(request != null);
		_npcRequestTargetItem.SetActive(false);
		_previewStarRewardObj.SetActive(false);
	}

	#region stage

	// a stage button: its order in the chapter (npc-major)
	public void OnClickStage(int stageOrder)
	{
		// This uses the same npc-major mapping as ResetUI, so stageOrder 0 is npc 1, stage 1.
		EnterStage(curChapterIdx, stageOrder / CSingleModeDefinition.NPC_STAGE_CNT + 1, stageOrder % CSingleModeDefinition.NPC_STAGE_CNT + 1);
	}

	private void EnterStage(int chapterIdx, int npcIdx, int stageNum)
	{
		// A stage the character cannot enter leaves the current position unchanged.
		if (!GameData.Character.IsSingleModeStageEnterable(chapterIdx, npcIdx, stageNum))
			return;

		curChapterIdx = chapterIdx;
		curNpcIdx = npcIdx;
		curStageNum = stageNum;
		var stage = Def.singleModeDefinition.GetStageInfo(chapterIdx, npcIdx, stageNum);
		// Only stages of mode o skip the enter dialog and go straight to the outro panel.
		if (stage.mode != SingleModeStagePrototype.SingleModeType.o)
		{
			UI.Appear<SingleModeStageEnterDialog>(p => p.Init(chapterIdx, npcIdx, stageNum, false));
			return;
		}

		// A cleared stage replays its outro with an empty reward list and does not ask the server.
		if (GameData.Character.IsClearSingleModeStage(chapterIdx, npcIdx, stageNum))
		{
			UI.Appear<SingleModeStageOutroPanel>(p => p.Init(stage, new List<CReward>(), chapterIdx, npcIdx, stageNum));
			return;
		}

		// Otherwise the server hands out the stage's rewards, and the reply callback opens the
		// outro with them.
		new Packet.SingleModeStageOutroRewardGet(chapterIdx, npcIdx, stageNum).Send(r =>
		{
			UI.Appear<SingleModeStageOutroPanel>(p => p.Init(stage, r.rewards, chapterIdx, npcIdx, stageNum));
		});
	}

	public void OnClickPrevChapter()
	{
		// There is no bounds check here, because ResetUI makes the arrow buttons interactable only
		// when the neighbouring chapter exists.
		curChapterIdx--;
		ResetUI();
	}

	public void OnClickNextChapter()
	{
		curChapterIdx++;
		ResetUI();
	}

	#endregion

	#region star reward

	public void OnClickPreviewStarReward(int rewardIdx)
	{
		previewRewardIdx = rewardIdx;
		var reward = Def.singleModeDefinition.starRewards[curChapterIdx].rewards[rewardIdx];
		// The text reads as current stars / stars needed, e.g. 12 / 30.
		_textPreviewStarReward.text = string.Format("{0} / {1}", GameData.Character.GetSingleModeTotalScoreInChapter(curChapterIdx), reward.starCnt);
		_previewStarRewardObj.SetActive(true);
	}

	public void OnClickClosePreviewStarReward()
	{
		previewRewardIdx = -1;
		_previewStarRewardObj.SetActive(false);
	}

	// receives the previewed reward once the chapter has enough stars
	public void OnClickGetStarReward()
	{
		// This claims the reward at previewRewardIdx, so the preview must be open and the index
		// must not be -1.
		int chapterIdx = curChapterIdx;
		int rewardIdx = previewRewardIdx;
		var reward = Def.singleModeDefinition.starRewards[chapterIdx].rewards[rewardIdx];
		if (GameData.Character.AlreadyGetSingleStarReward(chapterIdx, rewardIdx))
		{
			UI.ShowMessageBoxST("AlreadyGetStarReward");
			return;
		}
		if (GameData.Character.GetSingleModeTotalScoreInChapter(chapterIdx) < reward.starCnt)
		{
			UI.ShowMessageBoxST("NotEnoughStar");
			return;
		}

		new Packet.SingleStarRewardGet(chapterIdx, rewardIdx).Send(r =>
		{
			OnClickClosePreviewStarReward();
			UI.Appear<SimpleRewardGetPanel>(p => p.Init(r.rewards, RewardFromType.Single, true));
			// After the claim the avatar goes back to the character's own costumes, replacing the
			// preview outfit.
			StartCoroutine(RollBackOrgAvatar());
		});
	}

	// shows the avatar wearing the previewed star reward costume
	public IEnumerator ShowStarDressAvatar()
	{
		// This reads previewRewardIdx, so OnClickPreviewStarReward must run first.
		var reward = Def.singleModeDefinition.starRewards[curChapterIdx].rewards[previewRewardIdx];
		var costumes = GameData.Character.costumes.Clone();
		// For a costume or design reward, any worn costume of the same type is dropped before the
		// reward's item is added. Other reward types show the current outfit unchanged.
		if (reward.type == RewardType.costume || reward.type == RewardType.design)
		{
			var codef = Def.costumeDefinition.costumes[reward.GetCostumeId()];
			costumes.RemoveAll(c => c.type == codef.type);
			costumes.Add(new CCostumeItem() { itemId = reward.GetCostumeId() }.GetCostumeInfo());
		}
		// Avatars are removed first so that only the newly built one remains.
		_singleAvatarContext.RemoveAvatarAll();
		yield return _singleAvatarContext.AddAvatar(AvatarDataHolder.Make(GameData.Character.gender, costumes, "stand", false));
	}

	public IEnumerator RollBackOrgAvatar()
	{
		_singleAvatarContext.RemoveAvatarAll();
		yield return _singleAvatarContext.AddAvatar(
			AvatarDataHolder.Make(GameData.Character.gender, GameData.Character.costumes.Clone(), "stand", false));
	}

	#endregion

	#region npc request

	public void OnClickPhone()
	{
		// The request is read again on tap, and without one the tap does nothing.
		var request = GameData.Character.GetNpcRequest(curChapterIdx);
		if (request == null)
			return;
		_textNpcRequest.text = ST.Get(request.startText);
		_npcRequestTargetItem.SetActive(true);
	}

	#endregion
}
