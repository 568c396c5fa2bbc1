/*
 * Runs a seven-round pairwise costume survey. Two avatars are built from eight costume JSON
 * assets. After each pick, the replaced slot gets the next costume. Once the last costume has been
 * shown, the next pick sends the kept costume's index to the server. Control flows from
 * InitLazyLoad through StartAvatarLoading, then OnLazyLoadDone, then _ShowStartEffect. From there
 * ProcessChoice and ChangeAvatar restart each other until the final send. nextNpcIdx and
 * avatarIdxToNpcIdxMap are the shared state that records which costume each slot holds. Init must
 * be called before lazy loading and InitBackground, because both read enqueteInfo.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EnqueteSelectPanel : PanelContext, IAvatarVisibleControllable {
    [SerializeField] private AvatarContext _avatarContext;
    [SerializeField] private Text _enqueteConceptText;
    [SerializeField] private ContestTasteCatchChoiceAnswerObj _choiceAnswerObj;
    [SerializeField] private Slider _stepSlider;
    [SerializeField] private Text _stepText;

    [SerializeField] private GameObject _areaConceptTop;
    [SerializeField] private GameObject _areaConceptInfo;
    [SerializeField] private GameObject _areaChoice;
    [SerializeField] private GameObject _areaProgress;
    [SerializeField] private GameObject _areaBlackFrame;
    [SerializeField] private GameObject _areaFinishDialog;
    [SerializeField] private GameObject _areaBlackCurtain;

    private List<NPCCostumeInfo> npcInfos = new List<NPCCostumeInfo>();
    private bool selected = false;
    private bool leftSelect = false;
    private int nextNpcIdx = 0;
    private EnqueteShcedulePrototype enqueteInfo;
    /// <summary>
    /// Start positions for avatar slots 0 and 1. The _w list is used when presetGender is "w", and
    /// the _m list for any other value.
    /// </summary>
    private List<Vector3> presetAvatarPosition_w = new List<Vector3> { new Vector3(0.225f, 0.07f, 0), new Vector3(-0.225f, 0.07f, 0)};
    private List<Vector3> presetAvatarPosition_m = new List<Vector3> { new Vector3(0.25f, -0.05f, -2.0f), new Vector3(-0.25f, -0.05f, -2.0f)};
    /// <summary>
    /// Position given to the kept avatar on the finish screen.
    /// </summary>
    private Vector3 finalAvatarPosition_w = new Vector3(0, 0.07f, 3.0f);
    private Vector3 finalAvatarPosition_m = new Vector3(0, -0.05f, 1.0f);
    private string presetGender = "w";
    /// <summary>
    /// Maps an avatar slot (0 or 1) to the costume index it shows. It supplies both the animation
    /// key played and the value sent as the result.
    /// </summary>
    private Dictionary<int, int> avatarIdxToNpcIdxMap = new Dictionary<int, int>();

    public EnqueteSelectPanel()
    {
        _showStatusBar = false;
    }

    public override bool IsLogicalMasterPanel()
    {
        return true;
    }

    protected override void OnCovered(bool keepActivity)
    {
        base.OnCovered(keepActivity);
        // Avatars are hidden only when the panel is covered without keeping activity.
        // OnUncoverStart shows them again.
        if (!keepActivity)
        {
            SetAvatarVisible(false);
        }
    }

    protected override void OnUncoverStart(bool fromOpaqueFullScreen)
    {
        base.OnUncoverStart(fromOpaqueFullScreen);
        SetAvatarVisible(true);
    }

    protected override void OnDisappearFinish()
    {
        base.OnDisappearFinish();
        _avatarContext.RemoveAvatarAll();

        // Clears the flag that ProcessChoice sets to true just before sending the result.
        OverlayIconManager.Instance.setDelayMissionCompleteShow = false;
    }

    protected override void Awake()
    {
        base.Awake();
        _avatarContext.Init(0, false, 0, 0);
        // Routes the answer control's callback to OnChoiceAnswer, which sets the flag
        // ProcessChoice waits on.
        _choiceAnswerObj.OnChoiceHandler = OnChoiceAnswer;
    }

    public void Init(EnqueteShcedulePrototype enqueteInfo)
    {
        this.enqueteInfo = enqueteInfo;
        _enqueteConceptText.text = ST.GetContestTitle(enqueteInfo.tc_title);

        SetVisibleAreaSelect();
    }

    IEnumerator StartAvatarLoading()
    {
        // All eight costumes are loaded up front, but only two avatars are created. ChangeAvatar
        // reuses those two slots for costumes 2 to 7.
        const int EXAMPLE_CNT = 8;
        npcInfos.Clear();
        for (int loop = 0; loop < EXAMPLE_CNT; loop++)
        {
            // Asset names are enqueteInfo.tc, an underscore and a two-digit loop number, 00
            // through 07.
            var ta      = ABManager.LoadAsset(string.Format("{0}_{1:00}", enqueteInfo.tc, loop), typeof(TextAsset)) as TextAsset;
            var npcInfo = JsonMapper.Deserialize<NPCCostumeInfo>(ta.text);
            npcInfos.Add(npcInfo);
        }

        // すべてのcostumetagは同じ結果となる仕様のため、1つ目のcostumetypeをつかってプリセットをきめる
        presetGender = npcInfos[0].gender.ToString();

        // Clearing first guarantees that the two avatars added next sit at slots 0 and 1.
        _avatarContext.RemoveAvatarAll();
        yield return _avatarContext.AddAvatar(AvatarDataHolder.Make(npcInfos[0]));
        yield return _avatarContext.AddAvatar(AvatarDataHolder.Make(npcInfos[1]));

        SetAvatarAniSet(_avatarContext.GetAvatar(0), 0);
        SetAvatarAniSet(_avatarContext.GetAvatar(1), 1);
        yield return 0;

        // Slots start with costumes 0 and 1, so the next costume to show is 2. The progress then
        // reads step 1.
        avatarIdxToNpcIdxMap[0] = 0;
        avatarIdxToNpcIdxMap[1] = 1;
        nextNpcIdx = 2;

        RefreshStepProgress(nextNpcIdx - 1);
    }

    void SetAvatarAniSet(LayeredAvatar avt, int index)
    {
        if (enqueteInfo == null)
        {
            return;
        }

        // Fallback path: one random stand animation for the first costume's gender, registered
        // under the key index.ToString().
        if (enqueteInfo.npcAnis == null || enqueteInfo.npcAnis.Count == 0)
        {
            // 指定ファイルが無い場合はランダムで選択するように=>ここに入ってきたらおかしい
            var stylishHolder = ABManager.LoadAsset<AnimationClipHolder>(Def.animDefinition.GetRandomStandAnimName(npcInfos[0].gender) + ".fbx");
            EmotionAnimationClipInfo acinfo = new EmotionAnimationClipInfo();
            acinfo.clips = stylishHolder.animationClips;

            Dictionary<string, EmotionAnimationClipInfo> aniDic =
                new Dictionary<string, EmotionAnimationClipInfo> { { index.ToString(), acinfo } };
            avt.EmotionAnimationController.Init(stylishHolder.animationClips[0], aniDic);
            return;
        }

        // アニメーションを指定ファイルから取得
        var aniId = enqueteInfo.npcAnis[index % enqueteInfo.npcAnis.Count];
        AnimationClipHolder stylishHolderEq = null;

        NpcAniPrototype animPattern = Def.npcDefinition.npcAnis[aniId];
        Dictionary<string, EmotionAnimationClipInfo> aniDic_eq = null;
        animPattern.GetAnimSequence(out stylishHolderEq, ref aniDic_eq, "action", false);

        EmotionAnimationController eac = avt.EmotionAnimationController;
        eac.Init(stylishHolderEq.animationClips[0], aniDic_eq);
    }

    /// <summary>
    /// Plays the animation keyed by the slot's costume index, then slides the avatar back into its
    /// preset spot. The move runs without being awaited.
    /// </summary>
    void OnAvatarLoadDone(int index)
    {
        LayeredAvatar avt = _avatarContext.GetAvatar(index);

        // アバターのアニメーションを起動
        avt.EmotionAnimationController.Play(avatarIdxToNpcIdxMap[index].ToString());

        Vector3 startPos;
        if (presetGender == "w")
        {
            startPos = presetAvatarPosition_w[index];
        }
        else
        {
            startPos = presetAvatarPosition_m[index];
        }

        // Offscreen point one unit to the right for slot 0 and to the left for slot 1. The avatar
        // rolls from there to startPos over 0.4 seconds.
        Vector3 endPos = startPos + Vector3.right * (index == 0 ? 1 : -1);

        // ゆれものジグルのリセット
        avt.ResetJiggleBones();

        if (GlobalPhysicManager.instance)
        {
            GlobalPhysicManager.instance.ReduceDynamicRatio(1.5f, 0.1f, 0.90f);
        }

        Util.RollUp(this, 0.4f, endPos, startPos
                    , (v) => avt.transform.localPosition = v
                    , null, Util.EasedInOutValue, null, null);


    }

    protected override IEnumerator InitLazyLoad(bool appearing)
    {
        yield return StartAvatarLoading();
    }

    protected override IEnumerator OnLazyLoadDone()
    {
        OnAvatarLoadDone(0);
        OnAvatarLoadDone(1);

        // Started as a separate coroutine so OnLazyLoadDone can finish while the intro plays.
        StartCoroutine(_ShowStartEffect());
        yield return 0;
    }

    IEnumerator _ShowStartEffect()
    {
        var gameStartEff = ObjectPool.SpawnFromResourceTo<UIGameStartEff>("Prefab/UIPanel/GameStartEff", this.transform);
        gameStartEff.Init("eq", ST.Get("enquete"), ST.GetContestTitle(enqueteInfo.tc_title));

        // The intro shows for 2.5 seconds and fades its alpha from 1 to 0 over 0.2 seconds. It is
        // then returned to the pool before the first round starts.
        yield return new WaitForSeconds(2.5f);
        yield return Util.RollUp(this, 0.2f, 1.0f, 0f, (v) => gameStartEff.GetComponent<CanvasGroup>().alpha = v);

        gameStartEff.gameObject.SetActive(false);
        ObjectPool.Unspawn(gameStartEff.gameObject);

        StartCoroutine(ProcessChoice());
    }

    IEnumerator ProcessChoice()
    {
        // Clearing selected here discards any click made before this round began.
        _choiceAnswerObj.Reset(0f);
        selected = false;
        yield return Util.WaitForSignal( () => selected );

        // A left answer replaces slot 1 and any other answer replaces slot 0. The kept slot is
        // always 1 - changedIndex.
        var changedIndex = 0;
        if (leftSelect)
        {
            changedIndex = 1;
        }
        else
        {
            changedIndex = 0;
        }

        // Costumes 2 to 7 each take one change. When nextNpcIdx reaches 8, the seventh pick ends
        // the survey instead.
        if (nextNpcIdx < 8)
        {
            StartCoroutine(ChangeAvatar(changedIndex));
        }
        else
        {
            OverlayIconManager.Instance.setDelayMissionCompleteShow = true;

            PhoneInterface.analyzerProvider.Enquete(GA.EnqueteAction.Play);
            // Sends the costume index of the kept slot. The finish screen appears only in the
            // response callback.
            new Packet.EnqueteSelect( avatarIdxToNpcIdxMap[1 - changedIndex] ).Send(d=>{ 
                SetVisibleFinish();
                ShowFinalAvatar(1 - changedIndex);
            });
        }
    }

    /// <summary>
    /// Slides the replaced avatar out, dresses it in the next costume, then slides it back in via
    /// OnAvatarLoadDone. It then bumps nextNpcIdx, updates progress and starts the next round.
    /// </summary>
    IEnumerator ChangeAvatar(int index)
    {
        // アバターの退場
        LayeredAvatar avt = _avatarContext.GetAvatar(index);

        Vector3 startPos;
        if (presetGender == "w")
        {
            startPos = presetAvatarPosition_w[index];
        }
        else
        {
            startPos = presetAvatarPosition_m[index];
        }

        Vector3 endPos = startPos + Vector3.right * (index == 0 ? 1 : -1);

        // ゆれものジグルのリセット
        avt.ResetJiggleBones();

        if (GlobalPhysicManager.instance)
        {
            GlobalPhysicManager.instance.ReduceDynamicRatio(1.5f, 0.1f, 0.90f);
        }

        // This exit move is awaited, so the costume swap happens offscreen.
        yield return Util.RollUp(this, 0.4f, startPos, endPos
                               , (v) => avt.transform.localPosition = v
                               , null, Util.EasedInOutValue, null, null);

        // アバターの着せ替え
        NPCCostumeInfo npcInfo = npcInfos[nextNpcIdx];
        if (!StringExtentions.IsNullOrEmpty(npcInfo.skinTone))
        {
            avt.SetSkinTone(npcInfo.skinTone);
        }

        // Every part is removed before the new costume's parts are applied.
        avt.CI.RemoveAllPart();
        for (int loop = 0; loop < npcInfo.parts.Count; loop++)
        {
            avt.SetPart(npcInfo.parts[loop].partType, npcInfo.parts[loop].partName, npcInfo.parts[loop].assetName);

            for (int loop_c = 0; loop_c < npcInfo.parts[loop].p.Count; loop_c++)
            {
                string cId = npcInfo.parts[loop].p[loop_c];
                if (StringExtentions.IsNullOrEmpty(cId) == false)
                {
                    // Palette ids that LiaPaletteManager cannot find are set to null in the stored
                    // costume data before SetPalette receives the list.
                    if (Singleton<LiaPaletteManager>.instance.Get(cId) == null)
                    {
                        npcInfo.parts[loop].p[loop_c] = null;
                    }
                }
            }
            avt.SetPalette(npcInfo.parts[loop].partType, npcInfo.parts[loop].partName, npcInfo.parts[loop].p);
        }
        // Passing nextNpcIdx makes the animation key match the value written to
        // avatarIdxToNpcIdxMap below. OnAvatarLoadDone plays that key.
        SetAvatarAniSet(avt, nextNpcIdx);
        yield return avt.Apply(false);

        avatarIdxToNpcIdxMap[index] = nextNpcIdx;

        OnAvatarLoadDone(index);
        nextNpcIdx++;

        RefreshStepProgress(nextNpcIdx-1);
        StartCoroutine(ProcessChoice());
    }

    public void SetAvatarVisible(bool isVisible)
    {
        _avatarContext.SetAllAvatarVisible(isVisible);
    }

    public override void InitBackground()
    {
        _bgName = enqueteInfo.bg;
        base.InitBackground();
        // Runs after base.InitBackground, which leaves _bg set. The child named "bg" is then
        // resized to 1920 by 1920.
        _bg.transform.Find("bg").GetComponent<RectTransform>().sizeDelta = new Vector2(1920, 1920);
    }

    void OnChoiceAnswer(bool isLeft) {
        selected = true;
        leftSelect = isLeft;

        SoundManager.PlayOneShot("TasteCatchRightAnswer");
    }

    private void RefreshStepProgress(int stepIdx)
    {
        // The step shows against a total of 7. Step 3 reads "3/7", and the slider animates from
        // 2/7 (about 0.286) to 3/7 (about 0.429) over 0.5 seconds.
        _stepText.text = string.Format("{0}/{1}", stepIdx, (8 - 1));

        var startStep = (stepIdx - 1) / (float)(8 - 1);
        var endStep = stepIdx / (float)(8 - 1);
    
        Util.RollUp(this, 0.5F, startStep, endStep, (v) => _stepSlider.value = v);
    }

    void SetVisibleAreaSelect() {
        _areaConceptTop.SetActive(true);
        _areaConceptInfo.SetActive(true);
        _areaChoice.SetActive(true);
        _areaProgress.SetActive(true);

        _areaBlackFrame.SetActive(false);
        _areaFinishDialog.SetActive(false);

        _areaBlackCurtain.SetActive(false);
    }

    void SetVisibleFinish() {
        _areaConceptTop.SetActive(false);
        _areaConceptInfo.SetActive(false);
        _areaChoice.SetActive(false);
        _areaProgress.SetActive(false);

        _areaBlackFrame.SetActive(true);
        _areaFinishDialog.SetActive(true);

        _areaBlackCurtain.SetActive(true);

        // The curtain is activated before its alpha tween is played.
        _areaBlackCurtain.GetComponent<TweenAlpha>().Play(true);
    }

    void ShowFinalAvatar(int avatarIdx)
    {
        var avt = _avatarContext.GetAvatar(avatarIdx);
        if (presetGender == "w")
        {
            avt.transform.localPosition = finalAvatarPosition_w;
        }
        else
        {
            avt.transform.localPosition = finalAvatarPosition_m;
        }

        // The other slot is deactivated rather than removed. OnDisappearFinish removes all avatars
        // later.
        var deleteAvt = _avatarContext.GetAvatar(1-avatarIdx);
        deleteAvt.gameObject.SetActive(false);
    }

    public void OnClickFinishClose()
    {
        // Closing leads to OnDisappearFinish, which removes the avatars and clears the
        // mission-complete flag.
        UI.Disappear(this);
    }

}
