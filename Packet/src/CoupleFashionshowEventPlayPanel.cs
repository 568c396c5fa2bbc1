/*
 * Runs a couple fashion-show round in which the player's chosen outfit poses beside an NPC, built
 * on FashionBattleContext. Init passes both avatars, the taste condition for the player's gender
 * and the photo-time data to the base class, and sets up the score panel that the score-related
 * overrides forward to. InitLazyLoad spawns the two avatars and builds their animation tables.
 * _DoProcessSetPoseMainAvatar then runs the stop, the poses, the score, photo time and the reward
 * request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CoupleFashionshowEventPlayPanel : FashionBattleContext
{
    [SerializeField]
    private CoupleFashionShowScoreContext scoreContext;

    /// <summary>
    /// NPC settings; anim_play selects the second avatar's pose animations.
    /// </summary>
    private CEventDefinition.CoupleEventPrototype.NpcPrototype npcDef;

    public override bool OnHardwareBack(System.Action action = null)
    {
        return true;
    }

    public override bool IsLogicalSubPanel()
    {
        return true;
    }

    public void Init(List<CostumeInfo> selectedCostumeList, NPCCostumeInfo npc, CEventDefinition.CoupleEventPrototype coupleEventInfo, CEventDefinition.CoupleEventPrototype.NpcPrototype npcDef)
    {
        this.npcDef = npcDef;

        List<AvatarDataHolder> avatarDataHolders = new List<AvatarDataHolder>();

        CCharacterCostumeHolder characterCostumeholder = new CCharacterCostumeHolder();
        characterCostumeholder.gender = GameData.Character.gender;
        characterCostumeholder.costumes = selectedCostumeList;

        // Index 0 is the player and index 1 the NPC, and both InitLazyLoad and the pose routine
        // rely on this order.
        avatarDataHolders.Add(AvatarDataHolder.Make(characterCostumeholder, "stand", false));
        avatarDataHolders.Add(AvatarDataHolder.Make(npc));

        // The taste condition and the photo-time animations are chosen by the player's gender: the
        // w entries for w, the m entries otherwise.
        base.Init((GameData.Character.gender == Gender.w) ? npcDef.tc_w : npcDef.tc_m, avatarDataHolders, coupleEventInfo.photoTimeNote,
            (GameData.Character.gender == Gender.w) ? coupleEventInfo.photoTimeAni_w : coupleEventInfo.photoTimeAni_m);

        scoreContext.Init(coupleEventInfo.unitScore, coupleEventInfo.baseGetToken, coupleEventInfo.getTokenPerUnit, coupleEventInfo.ptIcon,
            () => Mathf.RoundToInt(photoTimeScore));

        Def.costumeDefinition.CalcCostumeScore(tc, selectedCostumeList, null, true, null, tc.badConcepts);
    }

    protected override int GetTotalScore()
    {
        return scoreContext.GetTotalScore();
    }

    protected override Vector3 GetPhotoTimeScoreAniTargetPos()
    {
        return scoreContext.GetPhotoTimeScoreAniTargetPos();
    }

    protected override IEnumerator ShowScore()
    {
        yield return scoreContext.ShowScore();
    }

    protected override IEnumerator ShowPhotoTimeScore()
    {
        yield return scoreContext.ShowPhotoTimeScore();
    }

    protected override void ShowResultBtn()
    {
        scoreContext.ShowResultBtn();

        // The token count sent is computed from the final total. When the server replies, a reward
        // panel is shown, and the second callback given to UI.Appear removes this panel.
        new Packet.CoupleEventClear(Def.eventDefinition.GetAppliedQuizEventId(QuizEventType.couple), scoreContext.GetTokenCnt()).Send((Packet.CoupleEventClear.ReceiveData receiveData) =>
        {
            UI.Appear<SimpleRewardGetPanel>(
                panel => panel.Init(receiveData.rewards, RewardFromType.Event, false),
                panel => UI.Disappear(this, null, true),
                null, true);
        }, null);
    }

    protected override void SetVisibleScoreRootObj(bool vis)
    {
        scoreContext.SetVisibleScoreRootObj(vis);
    }

    protected override IEnumerator InitLazyLoad(bool appearing)
    {
        _avatarContext.RemoveAvatarAll();

        yield return _avatarContext.AddAvatar(avatarDataHolders, startAnimation: false);

        // Camera moves target both avatars and use the player's gender.
        _multicamAnim.forGender = _avatarContext.GetAvatar(0).gender;
        _multicamAnim.targets.Clear();
        for (int i = 0; i < 2; ++i)
        {
            _multicamAnim.targets.Add(_avatarContext.GetAvatar(i).transform);
            LayeredAvatar tempAvatar = _avatarContext.GetAvatar(i);
            // The player is placed at x 25 and the NPC at x -25, both at y 0.02 and z -7.
            tempAvatar.transform.localPosition = new Vector3((i == 0) ? 25f : -25f, 0.02f, -7f);
            Dictionary<string, EmotionAnimationClipInfo> dicAnimations = null;
            AnimationClipHolder mainClip = null;

            NpcAniPrototype npcAniProto = null;
            if (i == 0)
                npcAniProto = Def.npcDefinition.npcAnis[tc.npcAnis[i]];
            else
                npcAniProto = Def.npcDefinition.npcAnis[npcDef.anim_play];

            // The player's poses come from the taste condition's first npcAnis entry and the NPC's
            // from anim_play. GetAnimSequence is called with the "action" prefix, which is also
            // the prefix the pose routine uses for action0, action1 and so on.
            npcAniProto.GetAnimSequence(out mainClip, ref dicAnimations, "action", false);

            // The walk style follows the taste condition's first stat, looked up for each avatar's
            // own gender.
            CostumeStatType prevTasteCostume = tc.statScore[0];
            SingleModeDirectingPrototype directingInfo = Def.GetSingleModeDefinition(tempAvatar.gender).directing[prevTasteCostume];
            AnimationClipHolder walkingClip_Loop = ABManager.LoadAsset<AnimationClipHolder>(directingInfo.walkingAni + "_Loop.fbx");
            EmotionAnimationClipInfo newClip_Loop = new EmotionAnimationClipInfo();
            newClip_Loop.clips = walkingClip_Loop.animationClips;
            // Dictionary.Add throws on an existing key, so the "walk", "stop" and "photoTime_"
            // keys must not already be in the table GetAnimSequence returned.
            dicAnimations.Add("walk", newClip_Loop);
            AnimationClipHolder walkingClip = ABManager.LoadAsset<AnimationClipHolder>(directingInfo.walkingAni + ".fbx");
            // duration is overwritten for each avatar, so the NPC's stop clip length is the value
            // kept.
            duration = walkingClip.animationClips[0].length;
            EmotionAnimationClipInfo newClip = new EmotionAnimationClipInfo();
            newClip.clips = walkingClip.animationClips;
            dicAnimations.Add("stop", newClip);
            // Each photo-time animation becomes photoTime_0, photoTime_1 and so on, in list order.
            for (int j = 0; j < photoTimeAni.Count; ++j)
            {
                AnimationClipHolder walkingClipPhotoTime = ABManager.LoadAsset<AnimationClipHolder>(photoTimeAni[j] + ".fbx");
                EmotionAnimationClipInfo newClip_PhotoTime = new EmotionAnimationClipInfo();
                newClip_PhotoTime.clips = walkingClipPhotoTime.animationClips;
                dicAnimations.Add("photoTime_" + j, newClip_PhotoTime);
            }

            tempAvatar.EmotionAnimationController.Init(mainClip.animationClips[0], dicAnimations);
        }


        photoTimeCam.gameObject.SetActive(false);
        photoTimeCtr.Reset();
        photoTimeCtr.gameObject.SetActive(false);

        yield return 0;
    }

    protected override IEnumerator _DoProcessSetPoseMainAvatar()
    {
        _btnSkip.gameObject.SetActive(false);
        avatarStopping = true;
        // Both avatars play their stop clip, but only the player's clip length sets the wait,
        // which ends 0.5 s before that clip finishes.
        float stopTime = _avatarContext.GetAvatar(0).EmotionAnimationController.Play("stop", 0.0f, false);
        _avatarContext.GetAvatar(1).EmotionAnimationController.Play("stop", 0.0f, false);

        yield return new WaitForSeconds(stopTime - 0.5f);
        avatarStopping = false;

        List<List<string>> aniNamesList = new List<List<string>>();
        List<NpcAniPrototype> npcAnis = new List<NpcAniPrototype>();
        for (int i = 0; i < 2; ++i)
        {
            NpcAniPrototype npcAniProto = null;
            if (i == 0)
                npcAniProto = Def.npcDefinition.npcAnis[tc.npcAnis[i]];
            else
                npcAniProto = Def.npcDefinition.npcAnis[npcDef.anim_play];
            // A random-type prototype plays one pose name, action0; other types play one name per
            // clip, so three clips give action0, action1 and action2.
            int poseCnt = ((npcAniProto.type == NpcAniSeqType.rnd) ? 1 : npcAniProto.ani.Count);

            List<string> aniNames = new List<string>();
            for (int j = 0; j < poseCnt; ++j)
                aniNames.Add(string.Format("action{0}", j));

            aniNamesList.Add(aniNames);
            _avatarContext.GetAvatar(i).EmotionAnimationController.PlaySeq(aniNames, npcAniProto.type);
            npcAnis.Add(npcAniProto);
        }
        yield return new WaitForSeconds(2.0f);

        _avatarContext.GetAvatar(0).IKLookAt = true;
        _avatarContext.GetAvatar(0).IKLookAtChangeLock = true;

        yield return ShowScore();

        photoTimeStart = true;

        yield return new WaitForSeconds(1.2f);

        // Waits for an outside signal between the score and photo time only when a handler is set.
        if (WaitForNextRoundHandler != null)
            yield return Util.WaitForSignal(WaitForNextRoundHandler);

        _avatarContext.GetAvatar(0).EmotionAnimationController.StopSeq();
        _avatarContext.GetAvatar(0).transform.localEulerAngles = Vector3.zero;

        int totalNoteCnt = 0;
        photoTimeNoteInfos.Clear();
        // One prototype is picked at random for each photo-time note entry, and their note counts
        // are summed to give the controller the total note count.
        foreach (var innerList in photoTimeNote)
        {
            PhotoTimeNotePrototype photoTimeNotePro = Def.singleModeDefinition.photoTimeNote[innerList.Value.GetRandom()];
            photoTimeNoteInfos.Add(photoTimeNotePro);
            totalNoteCnt += photoTimeNotePro.note.Count;
        }
        int totalScore = GetTotalScore();
        photoTimeCtr.SetStat(ST.Get("photoTime"), totalScore, totalNoteCnt);
        yield return DoPhotoTime();

        // After photo time the pose sequences resume; the NPC's is stopped first and then
        // restarted from its saved names.
        _avatarContext.GetAvatar(0).EmotionAnimationController.PlaySeq(aniNamesList[0], npcAnis[0].type);
        _avatarContext.GetAvatar(1).EmotionAnimationController.StopSeq();
        _avatarContext.GetAvatar(1).EmotionAnimationController.PlaySeq(aniNamesList[1], npcAnis[1].type);
        yield return ShowPhotoTimeScore();

        yield return new WaitForSeconds(1.5f);

        // Releases the look-at lock taken before the score reveal, then hides the photo-time
        // camera and sends the clear request.
        _avatarContext.GetAvatar(0).IKLookAtChangeLock = false;
        photoTimeCam.gameObject.SetActive(false);
        ShowResultBtn();
    }
}
