/*
 * Runs one fashion battle stage with two avatars: the player character at index 0 and the NPC at
 * index 1. Init must run before the panel appears, because OnAppearStart and InitBackground read
 * the stage prototype it looks up. InitLazyLoad spawns the avatars and builds each one's clip map.
 * OnLazyLoadDone then chains the intro effect, the walk-in, and the pose coroutine, which shows
 * scores, runs photo time and finally shows the result button. Camera cuts come from JSON events
 * raised by the multi-camera animation, and subclasses supply the score logic and score display.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public abstract class FashionBattleContext : PanelContext
{
    [SerializeField]
    protected AvatarContext _avatarContext;
    [SerializeField]
    protected CanvasGroup _roundCG;
    [SerializeField]
    protected UnityEngine.UI.Text _labelConcept;
    [SerializeField]
    protected UnityEngine.UI.Button _btnSkip;
    [SerializeField]
    protected MultiCameraBackground _multicamAnim;
    [SerializeField]
    protected TargetCamera photoTimeCam;
    [SerializeField]
    protected PhotoTimeController photoTimeCtr;

    /// <summary>
    /// Set only by Init; tc.statScore[0] chooses the BGM, the background and the walk directing.
    /// </summary>
    protected string                        tcKey;
    protected TasteCatchStagePrototype      tc;

    /// <summary>
    /// Each entry holds candidate note keys, and one key per entry is drawn at random before photo
    /// time.
    /// </summary>
    protected Dictionary<int, List<string>> photoTimeNote;
    /// <summary>
    /// Pose asset names; index j becomes the clip key "photoTime_j" in both avatars' maps.
    /// </summary>
    protected List<string>                  photoTimeAni;

    protected List<AvatarDataHolder>        avatarDataHolders = new List<AvatarDataHolder>();

    /// <summary>
    /// When set, the pose coroutine passes it to Util.WaitForSignal before photo time; when null,
    /// that wait is skipped.
    /// </summary>
    public Func<bool> WaitForNextRoundHandler;

    protected Animator              _bgAnimator;

    /// <summary>
    /// While true, LateUpdate pins both avatars to their lane X every frame.
    /// </summary>
    protected bool                  avatarStopping = false;
    /// <summary>
    /// Lane X per avatar: index 0 is the character, index 1 the NPC.
    /// </summary>
    private static readonly float[] avatarsPosX = new float[] {0.2f, -0.4f};
    protected float                 photoTimeScore = 0f;
    public bool                     photoTimeStart = false;
    /// <summary>
    /// Length of the first stop clip. It is overwritten per avatar in InitLazyLoad, so the NPC's
    /// value is the one kept.
    /// </summary>
    protected float                 duration = 0f;
    /// <summary>
    /// Set to -fsDistOffset; the skip button moves avatars to this Z, and the photo camera is
    /// placed relative to it.
    /// </summary>
    protected float                 needStopPositionZ = 0f;
    /// <summary>
    /// Built in the same enumeration order of photoTimeNote that DoPhotoTime later walks, so each
    /// index lines up with its entry.
    /// </summary>
    protected List<PhotoTimeNotePrototype> photoTimeNoteInfos = new List<PhotoTimeNotePrototype>();

    public FashionBattleContext()
    {
        _showStatusBar = false;
    }

    protected override void Awake()
    {
        base.Awake();

        _avatarContext.Init(0, false, 0, 0);
        // Animation events from the camera flow are routed to OnMultiCamAnimEventActivate.
        _multicamAnim.onEventActive.Add(OnMultiCamAnimEventActivate);
    }

    protected abstract int GetTotalScore();
    protected abstract Vector3 GetPhotoTimeScoreAniTargetPos();

    protected abstract IEnumerator ShowScore();
    protected abstract IEnumerator ShowPhotoTimeScore();
    protected abstract void ShowResultBtn();
    protected abstract void SetVisibleScoreRootObj(bool vis);

    protected override void OnAppearStart()
    {
        base.OnAppearStart();

        SoundManager.PlayBgm(tc.statScore[0], true);
    }

    protected override void OnCovered(bool keepActivity)
    {
        base.OnCovered(keepActivity);

        // Avatars and BGM are torn down only when the covering panel does not keep this one
        // active.
        if (!keepActivity)
        {
            _avatarContext.RemoveAvatarAll();
            SoundManager.StopBgm();
        }    
    }

    protected override void OnDisappearFinish()
    {
        base.OnDisappearFinish();

        // context에 소속되어 있던 StageAvatar들은 member라서 stage 전환시에 같이 날라가지만 
        // 혹 제대로 날라가지 않을 경우를 대비해 명시적으로 제거해 준다.
        _avatarContext.RemoveAvatarAll();
        SoundManager.StopBgm();
    }

    protected override IEnumerator InitLazyLoad(bool appearing)
    {
        // Emptied first so AddAvatar starts from an empty context when a load repeats.
        _avatarContext.RemoveAvatarAll();

        yield return _avatarContext.AddAvatar(avatarDataHolders);

        _multicamAnim.forGender = _avatarContext.GetAvatar(0).gender;
        
        _multicamAnim.targets.Clear();

        // Assumes AddAvatar produced at least two avatars.
        for (int i = 0; i < 2; i++)     // 2:chr, npc
        {
            _multicamAnim.targets.Add(_avatarContext.GetAvatar(i).transform);

            LayeredAvatar avatar = _avatarContext.GetAvatar(i);
            // Parks each avatar 25 units to one side; _DoProcessAppearMainAvatar later moves it
            // into its lane.
            avatar.transform.localPosition = new Vector3(i == 0 ? 25f : -25f, 0.02f, -7f);
            
            // Starts null and is filled by GetAnimSequence below, so each avatar gets its own map.
            Dictionary<string, EmotionAnimationClipInfo> emotionMap = null;
            AnimationClipHolder tempHolder = null;
            {
                NpcAniPrototype npcAni = Def.npcDefinition.npcAnis[tc.npcAnis[i]];
                npcAni.GetAnimSequence(out tempHolder, ref emotionMap, "action", false);
            }

            {
                CostumeStatType statOfStage = tc.statScore[0];
                // Directing is looked up per avatar gender, so each avatar loads walk clips for
                // its own gender.
                var stageDirecting = Def.GetSingleModeDefinition(avatar.gender).directing[statOfStage];

                // walk
                {
                    // The looping walk asset carries a "_Loop" suffix, while the stop asset below
                    // uses the bare name.
                    AnimationClipHolder walkAniHolder = ABManager.LoadAsset<AnimationClipHolder>(stageDirecting.walkingAni + "_Loop.fbx");

                    EmotionAnimationClipInfo newEmotionAni = new EmotionAnimationClipInfo();
                    newEmotionAni.clips = walkAniHolder.animationClips;
                    emotionMap.Add("walk", newEmotionAni);
                }

                // stop
                {
                    AnimationClipHolder stopAniHolder = ABManager.LoadAsset<AnimationClipHolder>(stageDirecting.walkingAni + ".fbx");

                    duration = stopAniHolder.animationClips[0].length;

                    EmotionAnimationClipInfo newEmotionAni = new EmotionAnimationClipInfo();
                    newEmotionAni.clips = stopAniHolder.animationClips;
                    emotionMap.Add("stop", newEmotionAni);
                }
                
                // Every pose is registered on both avatars, although DoPhotoTime plays them only
                // on avatar 0.
                for (int j = 0; j < photoTimeAni.Count; j++)
                {
                    // j 순서에 해당하는 사진을 찍은 포즈
                    AnimationClipHolder photoTimeAniHolder = ABManager.LoadAsset<AnimationClipHolder>(photoTimeAni[j] + ".fbx");

                    EmotionAnimationClipInfo newEmotionAni = new EmotionAnimationClipInfo();
                    newEmotionAni.clips = photoTimeAniHolder.animationClips;
                    emotionMap.Add("photoTime_" + j, newEmotionAni);
                }
            }

            // The first action clip is passed as the controller's base clip along with the
            // finished map.
            avatar.EmotionAnimationController.Init(tempHolder.animationClips[0], emotionMap);
        }

        // Photo time objects stay hidden and reset until DoPhotoTime turns them on.
        photoTimeCam.gameObject.SetActive(false);
        photoTimeCtr.Reset();
        photoTimeCtr.gameObject.SetActive(false);
        
        yield return 0;
    }

    protected override IEnumerator OnLazyLoadDone()
    {
        yield return base.OnLazyLoadDone();

        // Started rather than yielded, so the lazy load finishes while the intro plays.
        StartCoroutine(_ShowStartEffect());
    }

    public override void InitBackground()
    {
        base.InitBackground();

        CostumeStatType statOfStage = tc.statScore[0];
        var stageDirecting = Def.singleModeDefinition.directing[statOfStage];

        // The background's Animator later receives the "main" cross-fade, and its lighting is
        // handed to the photo time controller.
        GameObject bgAvatarInstance = _avatarContext.ShowBg(stageDirecting.bg, AvatarContext.BGType.Full3D);
        _bgAnimator = bgAvatarInstance.GetComponent<Animator>();
        photoTimeCtr.bgAvatarLighting = bgAvatarInstance.GetComponent<AvatarLighting>();
    }

    /// <summary>
    /// Resets the per-run flags and hides the round group and skip button, so the same panel can be
    /// reused for another stage.
    /// </summary>
    public void Init(string tcKey, List<AvatarDataHolder> avatarDataHolders, Dictionary<int, List<string>> photoTimeNote, List<string> photoTimeAni)
    {
        this.tcKey = tcKey;
        this.tc = Def.tasteCatchDefinition.tasteCatchs[tcKey];

        this.avatarDataHolders = avatarDataHolders;
        this.photoTimeNote = photoTimeNote;
        this.photoTimeAni = photoTimeAni;

        _roundCG.gameObject.SetActive(false);
        _btnSkip.gameObject.SetActive(false);

        avatarStopping = false;
        photoTimeStart = false;
    }

    /// <summary>
    /// Jumps both avatars to the stop Z in their lanes. Because needStopPositionZ lies inside the
    /// stop distance, the walk loop sees the threshold crossed on its next frame and starts the
    /// pose.
    /// </summary>
    public void OnClickSkip()
    {
        for (int i = 0; i < 2; i++)
        {
            LayeredAvatar avatar = _avatarContext.GetAvatar(i);
            avatar.transform.localPosition = new Vector3(avatarsPosX[i], avatar.transform.localPosition.y, needStopPositionZ);
            avatar.ResetJiggleBones();
        }

        _multicamAnim.PlayFixedTime("mainCamFlow", 1f, 10f);
    }

    /// <summary>
    /// LateUpdate runs after Unity's animation update, so any X change made during that update is
    /// overwritten here.
    /// </summary>
    void LateUpdate()
    {
        if (avatarStopping)
        {
            for (int i = 0; i < 2; i++)
            {
                LayeredAvatar avatar = _avatarContext.GetAvatar(i);
                avatar.transform.localPosition = new Vector3(avatarsPosX[i], avatar.transform.localPosition.y, avatar.transform.localPosition.z);
                avatar.ResetJiggleBones();
            }
        }
    }

    IEnumerator _ShowStartEffect()
    {
        // Shows the start effect for 2.5 s, fades its CanvasGroup alpha through Util.RollUp, and
        // returns it to the pool before the walk-in starts.
        UIGameStartEff gameStartEff = ObjectPool.SpawnFromResourceTo<UIGameStartEff>("Prefab/UIPanel/GameStartEff", transform);
        gameStartEff.Init("bt", ST.Get("FashionShowMyBag_Title_bt"), ST.GetTasteCatchTitle(tcKey));

        yield return new WaitForSeconds(2.5f);

        yield return Util.RollUp(this, 0.2f, 1f, 0f,
            (v) =>
            {
                gameStartEff.GetComponent<CanvasGroup>().alpha = v;
            },
            null, null, null, null);

        gameStartEff.gameObject.SetActive(false);
        ObjectPool.Unspawn(gameStartEff.gameObject);

        StartCoroutine(_DoProcessAppearMainAvatar());
    }

    IEnumerator _DoProcessAppearMainAvatar()
    {
        CostumeStatType statOfStage = tc.statScore[0];
        var stageDirecting = Def.singleModeDefinition.directing[statOfStage];

        LayeredAvatar avatarChr = _avatarContext.GetAvatar(0);
        LayeredAvatar avatarNpc = _avatarContext.GetAvatar(1);

        float walkSpeed = Def.animDefinition.walkSpeed[stageDirecting.walkingAni].loop;
        float stopSpeed = Def.animDefinition.walkSpeed[stageDirecting.walkingAni].stop;
        float needStopDistOffset = Def.animDefinition.walkSpeed[stageDirecting.walkingAni].fsDistOffset;

        // For example, stopSpeed 2, duration 1.5 and fsDistOffset 1 give needStopDist 4 and
        // needStopPositionZ -1.
        needStopPositionZ = -needStopDistOffset;
        float needStopDist = stopSpeed * duration + needStopDistOffset;

        // Both avatars start at Z -7 in their lanes, facing forward with jiggle bones reset.
        avatarChr.transform.localPosition = new Vector3(avatarsPosX[0], 0.02f, -7f);
        avatarNpc.transform.localPosition = new Vector3(avatarsPosX[1], 0.02f, -7f);

        avatarChr.transform.localEulerAngles = Vector3.zero;
        avatarNpc.transform.localEulerAngles = Vector3.zero;

        avatarChr.ResetJiggleBones();
        avatarNpc.ResetJiggleBones();

        avatarChr.EmotionAnimationController.Play("walk", 0f, true);
        avatarNpc.EmotionAnimationController.Play("walk", 0f, true);

        float camAniSpeedRat = Def.animDefinition.walkSpeed[stageDirecting.walkingAni].camAniSpeed;

        _multicamAnim.CrossFadeAnim("mainCamFlow", camAniSpeedRat);
        _bgAnimator.CrossFade("main", 0.1f);

        _btnSkip.gameObject.SetActive(true);

        // Polls once per frame. With needStopDist 4, the stop begins once the character's Z passes
        // -4, leaving distance for the stop clip to play out.
        while(true)
        {
            if (avatarChr.transform.localPosition.z > - (needStopDist))
            {
                // Cuts to one of Camera003, Camera010 or Camera011, then starts the pose
                // coroutine.
                DoProcessCEvent("[3, 10, 11]");
                StartCoroutine(_DoProcessSetPoseMainAvatar());
                break;
            }
            yield return 0;
        }

        yield return 0;
    }

    /// <summary>
    /// Started both from the walk loop and from a "setPose" camera event.
    /// </summary>
    protected virtual IEnumerator _DoProcessSetPoseMainAvatar()
    {
        _btnSkip.gameObject.SetActive(false);
        // X pinning stays on until 0.5 s before the stop clip ends; a Play return of 2.0 means 1.5
        // s of pinning.
        avatarStopping = true;

        float stopTime = _avatarContext.GetAvatar(0).EmotionAnimationController.Play("stop", 0f, false);

        _avatarContext.GetAvatar(1).EmotionAnimationController.Play("stop", 0f, false);

        yield return new WaitForSeconds(stopTime - 0.5f);

        avatarStopping = false;

        List<NpcAniPrototype> npcAnis = new List<NpcAniPrototype>();
        List<List<string>> aniNamesList = new List<List<string>>();

        for (int i = 0; i < 2; i++)
        {
            npcAnis.Add(Def.npcDefinition.npcAnis[tc.npcAnis[i]]);

            // A random-type set plays only "action0", while other types play "action0" through
            // "action(n-1)"; three clips give action0, action1, action2.
            int count = npcAnis[i].type == NpcAniSeqType.rnd ? 1 : npcAnis[i].ani.Count;

            List<string> aniNames = new List<string>();

            for(int j = 0; j < count; j++)
            {
                aniNames.Add(string.Format("action{0}", j));
            }

            // Kept so the same sequences can be restarted after photo time.
            aniNamesList.Add(aniNames);

            _avatarContext.GetAvatar(i).EmotionAnimationController.PlaySeq(aniNames, npcAnis[i].type, 0.5f);
        }

        yield return new WaitForSeconds(2.0f);

        // Look-at stays enabled and locked on the character through scoring and photo time, and is
        // unlocked near the end.
        _avatarContext.GetAvatar(0).IKLookAt = true;
        _avatarContext.GetAvatar(0).IKLookAtChangeLock = true;

        yield return ShowScore();

        photoTimeStart = true;

        yield return new WaitForSeconds(1.2f);

        if (WaitForNextRoundHandler != null)
        {
            yield return Util.WaitForSignal(WaitForNextRoundHandler);
        }

        // Only the character's sequence is stopped and its rotation reset before photo time; the
        // NPC is handled when photo time parks it.
        _avatarContext.GetAvatar(0).EmotionAnimationController.StopSeq();
        _avatarContext.GetAvatar(0).transform.localEulerAngles = Vector3.zero;

        int totalNoteCnt = 0;

        // One note set is drawn per photoTimeNote entry; for example, sets of 4 and 6 notes give
        // totalNoteCnt 10.
        photoTimeNoteInfos.Clear();
        foreach (var elem in photoTimeNote)
        {
            var noteInfo = Def.singleModeDefinition.photoTimeNote[elem.Value.GetRandom()];
            photoTimeNoteInfos.Add(noteInfo);
            totalNoteCnt += noteInfo.note.Count;
        }

        int totalScore = GetTotalScore();

        photoTimeCtr.SetStat(ST.Get("photoTime"), totalScore, totalNoteCnt);

        // 포토타임 연출 
        yield return DoPhotoTime();

        _avatarContext.GetAvatar(0).EmotionAnimationController.PlaySeq(aniNamesList[0], npcAnis[0].type, 0.5f);
        // The NPC sequence is stopped before restarting, because it was never stopped earlier; the
        // character's was stopped before photo time.
        _avatarContext.GetAvatar(1).EmotionAnimationController.StopSeq();
        _avatarContext.GetAvatar(1).EmotionAnimationController.PlaySeq(aniNamesList[1], npcAnis[1].type, 0.5f);

        yield return ShowPhotoTimeScore();

        yield return new WaitForSeconds(1.5f);

        _avatarContext.GetAvatar(0).IKLookAtChangeLock = false;

        photoTimeCam.gameObject.SetActive(false);
        ShowResultBtn();
    }

    protected IEnumerator DoPhotoTime()
    {
        SetVisibleScoreRootObj(false);

        Vector3 npcPos = _avatarContext.GetAvatar(1).transform.localPosition;
        // Saves the NPC's position and lifts it 500 units up, out of shot, until it is restored
        // after the notes.
        _avatarContext.GetAvatar(1).transform.localPosition = new Vector3(avatarsPosX[1], 500f, 0f);
        
        // 포토타임 연출
        photoTimeCam.gameObject.SetActive(true);
        photoTimeCam.GetComponent<TargetCamera>().targetHeight = Def.singleModeDefinition.photoTimeConst.heightOfPhotoCam;
        // The camera sits at the configured height, distOfPhotoCam beyond the stop Z, aimed at the
        // character's hip.
        photoTimeCam.transform.localPosition = new Vector3(0f, Def.singleModeDefinition.photoTimeConst.heightOfPhotoCam, needStopPositionZ + Def.singleModeDefinition.photoTimeConst.distOfPhotoCam);

        photoTimeCam.target = null;
        photoTimeCam.target = _avatarContext.GetAvatar(0).GetHipTransform();

        photoTimeCtr.gameObject.SetActive(true);
        photoTimeCtr.avatar = _avatarContext.GetAvatar(0);

        Vector3 targetPos = GetPhotoTimeScoreAniTargetPos();

        _avatarContext.GetAvatar(0).SetEyeLookAtTarget(photoTimeCam.transform);

        GameObject effPrefab = ObjectPool.SpawnFromAssetBundleTo("effscene_photoTimeObj", transform);

        yield return new WaitForSeconds(2.0f);

        effPrefab.SetActive(false);

        int noteCnt = 0;
        int noteIdx = 0;

        // Each entry plays a random pose, with Random.Range's upper bound exclusive, and consumes
        // the next pre-drawn note set. noteCnt therefore ends equal to the totalNoteCnt given to
        // SetStat.
        foreach (var elem in photoTimeNote)
        {
            int photoTimeAniIdx = UnityEngine.Random.Range(0, photoTimeAni.Count);

            _avatarContext.GetAvatar(0).EmotionAnimationController.Play("photoTime_" + photoTimeAniIdx, 0.5f, true);
            PhotoTimeNotePrototype noteInfo = photoTimeNoteInfos[noteIdx++];
            noteCnt += noteInfo.note.Count;

            yield return photoTimeCtr.PlayNotes(noteInfo, targetPos);
        }

        // PlayNotes may return before its notes are scored, so this waits for the controller to
        // finish all of them.
        yield return new WaitUntil(() => photoTimeCtr.IsFinishAllNoteProcess());

        ObjectPool.Unspawn(effPrefab);

        yield return new WaitForSeconds(0.5f);

        // For example, 36 points over 8 notes gives 4.5, which plays Cheer_Small; below 3, no
        // sound plays.
        float avgScore = photoTimeCtr.totalScorePt / noteCnt;

        if (avgScore >= 5f)
        {
            SoundManager.PlayOneShot("Cheer_Big");
        }
        else if (avgScore >= 4f)
        {
            SoundManager.PlayOneShot("Cheer_Small");
        }
        else if (avgScore >= 3f)
        {
            SoundManager.PlayOneShot("Clapping");
        }

        photoTimeCam.gameObject.SetActive(false);
        photoTimeCtr.gameObject.SetActive(false);
        // The controller's final stat score is stored before the controller is disabled.
        photoTimeScore = photoTimeCtr.curStatScore;

        _avatarContext.GetAvatar(1).transform.localPosition = npcPos;

        // Puts both avatars back in their lanes facing forward, then points the character's eyes
        // at the current show camera.
        for (int i = 0; i < 2; i++)
        {
            LayeredAvatar avatar = _avatarContext.GetAvatar(i);
            avatar.transform.localPosition = new Vector3(avatarsPosX[i], avatar.transform.localPosition.y, avatar.transform.localPosition.z);
            avatar.transform.localEulerAngles = Vector3.zero;
            avatar.ResetJiggleBones();
        }

        _avatarContext.GetAvatar(0).SetEyeLookAtTarget(_multicamAnim.GetCurCamera().transform);
        SetVisibleScoreRootObj(true);
    }

    void OnMultiCamAnimEventActivate(string param)
    {
        // The event parameter is a JSON object of string pairs, and each key is handled in turn;
        // unknown keys are ignored.
        Dictionary<string, string> paramDict = JsonMapper.Deserialize<Dictionary<string, string>>(param);

        foreach (var elem in paramDict)
        {
            switch (elem.Key)
            {
                case "cr":
                    { 
                        // Random.Range(0, 2) returns 0 or 1, so a "cr" cut happens about half the
                        // time.
                        if(UnityEngine.Random.Range(0, 2) % 2 == 0)
                        {
                            DoProcessCEvent(elem.Value);
                        }
                    }
                    break;
                case "c":
                    DoProcessCEvent(elem.Value);
                    break;
                case "setPose":
                    StartCoroutine(_DoProcessSetPoseMainAvatar());
                    break;
            }
        }
    }

    /// <summary>
    /// Takes a JSON list of camera indices and activates a random camera named CameraNNN from it.
    /// </summary>
    private void DoProcessCEvent(string param)
    {
        List<int> indices = JsonMapper.Deserialize<List<int>>(param);

        Camera prevCam = _multicamAnim.GetCurCamera();

        if(prevCam != null && indices.Count > 1)
        {
            // Reads the index from the current camera's parent name after its first six
            // characters; a parent named Camera010 yields 10.
            int prevIdx = int.Parse(prevCam.transform.parent.name.Substring(6));
            // Removed only when another candidate remains, so [3, 10, 11] with camera 10 active
            // picks from 3 or 11, while [10] alone stays as it is.
            indices.Remove(prevIdx);
        }

        _multicamAnim.SetActiveCamearaByName(string.Format("Camera{0:000}", indices.GetRandom()));

        // c 명령어에 의해 카메라 전환이 이루어졌으면
        if(prevCam != _multicamAnim.GetCurCamera())
        {
            _avatarContext.avatarCamera = _multicamAnim.GetCurCamera();
            _avatarContext.GetAvatar(0).SetEyeLookAtTarget(_multicamAnim.GetCurCamera().transform);
            _avatarContext.GetAvatar(1).SetEyeLookAtTarget(_multicamAnim.GetCurCamera().transform);

            for (int i = 0; i < 2; i++)
            {
                LayeredAvatar avatar = _avatarContext.GetAvatar(i);
                avatar.transform.localPosition = new Vector3(avatarsPosX[i], avatar.transform.localPosition.y, avatar.transform.localPosition.z);
                avatar.transform.localEulerAngles = Vector3.zero;
            }

            _avatarContext.GetAvatar(1).transform.position = new Vector3(_avatarContext.GetAvatar(1).transform.position.x, _avatarContext.GetAvatar(1).transform.position.y, _avatarContext.GetAvatar(0).transform.position.z);
            _avatarContext.GetAvatar(1).ResetJiggleBones();
        }
    }
}
