/*
 * Runs the audition show on the FashionShowContext base and reports its result. Init adds the
 * player's avatar after the rivals, passes the stage and photo-time settings to the base and wires
 * AuditionScoreContext, to which the score and display overrides delegate. When the base shows the
 * result button, ShowResultUI sends AuditionClear, updates the stored audition info, shows rank
 * and score, and after a reward panel returns to AuditionMainPanel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Packet;

public class AuditionPlayPanel : FashionShowContext {
    [SerializeField] private AuditionScoreContext scoreContext;

    [SerializeField] private GameObject _resultObj;
    [SerializeField] private Text _rankText;
    [SerializeField] private Text _scoreText;

    private List<CostumeInfo> selectedCostumeList;
    private string adId;

    public override bool OnHardwareBack(System.Action action = null) {
        // Returning true with no action makes the back key do nothing during the show.
        return true;
    }

    public void Init(List<CostumeInfo> selectedCostumeList, string adId, List<AvatarDataHolder> otherUserAvatarDataHolder) {
        this.selectedCostumeList = selectedCostumeList;
        this.adId = adId;

        AuditionPrototype ap = Def.auditionDefinition.GetAuditionInfo(adId);

        // The player's avatar is appended after the five rivals, so it is the last holder passed
        // to the base.
        otherUserAvatarDataHolder.Add(AvatarDataHolder.Make(new CCharacterCostumeHolder { gender = GameData.Character.gender, costumes = selectedCostumeList }, "stand", false));

        base.Init(ap.tc[0], Def.tasteCatchDefinition.tasteCatchs[ap.tc[0]] ,otherUserAvatarDataHolder, ap.photoTimeNote, ap.photoTimeAni);

        // The photo-time score is read and rounded each time the callback runs; Mathf.RoundToInt
        // rounds halves to even, e.g. 12.5 gives 12 and 13.5 gives 14.
        scoreContext.Init(ap.unitScore, () => { return Mathf.RoundToInt(photoTimeScore); });

        Def.costumeDefinition.CalcCostumeScore(tc, selectedCostumeList, null, true, null, tc.badConcepts, ap);
        _resultObj.SetActive(false);
    }

    public override bool IsLogicalSubPanel() {
        return true;
    }

    protected override int GetTotalScore() {
        return scoreContext.GetTotalScore();
    }

    protected override Vector3 GetPhotoTimeScoreAniTargetPos() {
        return scoreContext.GetPhotoTimeScoreAniTargetPos();
    }

	protected override IEnumerator ShowScore() {
        yield return scoreContext.ShowScore();
	}

    protected override IEnumerator ShowPhotoTimeScore() {
        yield return scoreContext.ShowPhotoTimeScore();
    }

    protected override void ShowResultBtn() {
        scoreContext.ShowResultBtn();
        StartCoroutine(ShowResultUI());
    }

    protected override void SetVisibleScoreRootObj(bool vis) {
        scoreContext.SetVisibleScoreRootObj(vis);
    }

    private IEnumerator ShowResultUI() {
        List<string> costumeIds = new List<string>();
        for(int a = 0; a < selectedCostumeList.Count; a++) {
            costumeIds.Add(selectedCostumeList[a].di);
        }

        WaitFrameYieldable yieldable = new WaitFrameYieldable();

        List<CReward> rewards = null;

        int curScore = Mathf.RoundToInt(GetTotalScore());
        OverlayIconManager.Instance.setDelayMissionCompleteShow = true;
        new AuditionClear(adId, Mathf.RoundToInt(GetTotalScore()), costumeIds).Send((d) => {
            int bestScore = GameData.Account.auditionInfo.GetMyAuditionScore(GameData.Character.id);
            // The best-costume list is replaced only when this score beats the stored best, e.g.
            // best 900 and score 950 store these costumes while score 800 keeps the old list;
            // score, rank and total count are passed either way.
            if(curScore > bestScore) {
                GameData.Account.auditionInfo.UpdateAuditionInfo(curScore, d.rank, costumeIds, d.totalCnt);
            } else {
                GameData.Account.auditionInfo.UpdateAuditionInfo(curScore, d.rank, GameData.Account.auditionInfo.GetMyAuditionBestCostumeList(GameData.Character.id), d.totalCnt);
            }

            _resultObj.SetActive(true);
            _rankText.text = GameData.Account.auditionInfo.GetMyAuditionRankString();
            _scoreText.text = curScore.ToString() + ST.Get("unit_score");
            rewards = d.rewards;

            // Finishing a frame later lets the result UI show before the coroutine goes on.
            yieldable.SetDoneAfterFrame(1);
        });

        yield return yieldable;

        // The result stays on screen for one second before the reward panel.
        yield return new WaitForSeconds(1f);

        UI.Appear<SimpleRewardGetPanel>((p) => {
            p.Init(rewards, RewardFromType.AuditionJoin, true);
        }, (p) => {
            // Closing the reward panel returns to AuditionMainPanel.
            UI.DisappearTo<AuditionMainPanel>();
        });
    }
}
