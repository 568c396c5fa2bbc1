/*
 * Stages a 3D celebration scene for another player's contest boast and lets the viewer send a
 * celebration. Init stores the boast, picks a stage directing entry by gender and stat, and loads
 * walk, stop, ceremony and idle clips into animInfoMap. InitBackground then spawns the stage
 * background from that entry, and InitLazyLoad adds one avatar dressed in the boast's costumes.
 * Once loading is done, PlayWinCeremony walks the avatar forward from z = -7 under a multi-camera
 * animation, switches cameras as it nears its stop point, and poses it. Events from the camera
 * animation arrive as JSON and either pick cameras or trigger the pose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CelebrateContestPanel : PanelContext, IAvatarVisibleControllable
{
    [SerializeField]
    public AvatarContext _avatarContext;
    [SerializeField]
    private Camera _backCamera;
    [SerializeField]
    private MultiCameraBackground _multicamAnim;
    [SerializeField]
    private GameObject _areaParticle;
    [SerializeField]
    private Text _title;
    [SerializeField]
    private Text _celebrateCnt;

    /// <summary>
    /// Animator on the spawned background prefab. It is set in InitBackground and used by
    /// InitLazyLoad and PlayCameraWork, so both rely on InitBackground having run first.
    /// </summary>
    private Animator _bgAnimator;
    /// <summary>
    /// Directing entry chosen in Init from the boast's gender and stat. It supplies the background,
    /// the contest clip base name and the walking speed key.
    /// </summary>
    private SingleModeDirectingPrototype stageDirecting;
    private CFamilyBoastElement boastInfo;
    private string ownerId;

    private AnimationClipHolder idle;
    /// <summary>
    /// Named clip sets for the avatar's emotion controller. The field starts null and is filled by
    /// reference in LoadAnims.
    /// </summary>
    private Dictionary<string, EmotionAnimationClipInfo> animInfoMap;
    protected float needStopPositionZ = 0;

    public CelebrateContestPanel()
        : base()
    {
        _showStatusBar = false;
    }

    protected override void Awake()
    {
        base.Awake();
        _avatarContext.Init(0, false, 0, 0);
        // Every event string fired by the camera animation goes to OnMultiCamAnimEventActivate,
        // which parses it as JSON.
        _multicamAnim.onEventActive.Add(this.OnMultiCamAnimEventActivate);
    }

    public override bool IsLogicalSubPanel()
    {
        return true;
    }

    protected override void OnDisappearStart()
    {
        base.OnDisappearStart();
        // Tears the scene down as soon as hiding begins, which also turns back on the shared UI
        // back end that Init hid.
        this.Fini();
    }

    protected override void OnDisappearFinish()
    {
        base.OnDisappearFinish();
        SoundManager.StopBgm();
    }

    protected override void OnCovered(bool keepActivity)
    {
        base.OnCovered(keepActivity);
        // The avatar and music are released only when the covering panel does not keep this one
        // active.
        if (!keepActivity)
        {
            _avatarContext.RemoveAvatarAll();
            SoundManager.StopBgm();
        }
    }

    public void Init(CFamilyBoastElement boastInfo, string ownerId, string ownerName)
    {
        this.boastInfo = boastInfo;
        this.ownerId = ownerId;
        // stageDirecting is set first because LoadAnims, and later InitBackground, both read it.
        stageDirecting = Def.GetSingleModeDefinition(boastInfo.cGender).directing[boastInfo.cStat];

        _areaParticle.SetActive(false);

        LoadAnims();

        UI.instance.UIBackEnd.SetActive(false);

        _title.text = string.Format(ST.Get("CelebrateContest_Title"), ownerName);
        _celebrateCnt.text = boastInfo.celebrateIds.Count.ToString();
    }

    public void OnClickCelebrate()
    {
        // On the server reply, the returned reward is shown, and the second callback passed to
        // Appear closes this panel.
        new Packet.FamilySendCelebrate(GameData.Account.fId, boastInfo.type, ownerId).Send(
            (d) =>
            {
                UI.Appear<SimpleRewardGetPanel>(
                    p =>
                    {
                        p.Init(new List<CReward>() { d.reward }, RewardFromType.FamilyCelebrate, true);
                    },
                    p =>
                    {
                        UI.Disappear(this);
                    },
                    null,
                    true);
            });
    }

    public void OnClickShowCostumeList()
    {
        UI.Appear<ViewCostumeListDialog>(p => p.Init(boastInfo.cCostumes),
            null, null, true);
    }

    private void Fini()
    {
        _areaParticle.SetActive(false);
        _avatarContext.RemoveAvatarAll();

        UI.instance.UIBackEnd.SetActive(true);
    }

    public override void InitBackground()
    {
        base.InitBackground();
        var bgPrefab = _avatarContext.ShowBg(stageDirecting.bg, AvatarContext.BGType.Full3D);
        _bgAnimator = bgPrefab.GetComponent<Animator>();
    }

    /// <summary>
    /// Adds one entry to the clip map under name by loading "&lt;loadName&gt;.fbx". A name already
    /// present is left untouched, and a null or empty loadName falls back to name; for example,
    /// "walk" with contestAni "X" loads "X_Loop.fbx".
    /// </summary>
    void LoadAnimByName(Dictionary<string, EmotionAnimationClipInfo> animInfoMap, string name, string loadName = null)
    {
        if (animInfoMap.ContainsKey(name))
            return;

        if (loadName.IsNullOrEmpty())
            loadName = name;

        var firstAnimHolder = ABManager.LoadAsset<AnimationClipHolder>(loadName + ".fbx");

        EmotionAnimationClipInfo clipInfo = new EmotionAnimationClipInfo();
        clipInfo.clips = firstAnimHolder.animationClips;
        animInfoMap[name] = clipInfo;
    }

    private void LoadAnims()
    {
        Gender gender = boastInfo.cGender;
        AnimationClipHolder firstAnimHolder;
        var npcDef = Def.GetNpcDefinition(gender);
        var contestDef = Def.GetContestDefinition(gender);

        NpcAniPrototype npcAni = npcDef.npcAnis[contestDef.anim.winnerCeremonyAnim];
        // animInfoMap is passed by reference here, before LoadAnimByName calls ContainsKey on it,
        // so GetAnimSequence must leave it non-null.
        npcAni.GetAnimSequence(out firstAnimHolder, ref animInfoMap, "winnerCeremony", true);

        // Only the first of the boast's NPC animation ids is used, and it is loaded under the
        // "action" prefix.
        npcAni = npcDef.npcAnis[boastInfo.cNpcAnis[0]];
        npcAni.GetAnimSequence(out firstAnimHolder, ref animInfoMap, "action", true);

        LoadAnimByName(animInfoMap, "walk", stageDirecting.contestAni + "_Loop");
        LoadAnimByName(animInfoMap, "stop", stageDirecting.contestAni);

        // Gender.w gets one idle asset and every other gender gets the other.
        if (boastInfo.cGender == Gender.w)
        {
            idle = ABManager.LoadAsset<AnimationClipHolder>("a_stand01.fbx");
        }
        else
        {
            idle = ABManager.LoadAsset<AnimationClipHolder>("a_m_cut_09.fbx");
        }
    }

    protected override IEnumerator InitLazyLoad(bool appearing)
    {
        _bgAnimator.gameObject.SetActive(true);
        // The camera-flow object stays inactive until PlayCameraWork turns it on.
        _multicamAnim.gameObject.SetActive(false);

        _backCamera.clearFlags = CameraClearFlags.SolidColor;
        _backCamera.transform.localPosition = new Vector3(0.0f, 10.0f, 50.0f);

        // This is the only avatar the panel adds; every later step reads it back through
        // GetAvatar(0).
        var holder = AvatarDataHolder.Make(boastInfo.cGender, boastInfo.cCostumes, "stand", false);

        yield return _avatarContext.AddAvatar(holder, false);
    }

    protected override IEnumerator OnLazyLoadDone()
    {
        yield return base.OnLazyLoadDone();
        // The ceremony starts only after the base lazy-load steps finish, so the avatar exists
        // when PlayWinCeremony fetches it.
        this.StartCoroutine(PlayWinCeremony());
    }

    public void SetAvatarVisible(bool isVisible)
    {
        _avatarContext.SetAllAvatarVisible(isVisible);
    }


    private void PlayCameraWork()
    {
        _multicamAnim.gameObject.SetActive(true);
        var walkAniInfo = Def.animDefinition.walkSpeed[stageDirecting.walkingAni];
        var camAniSpeed = walkAniInfo.camAniSpeed;

        // Camera flow speed is taken from the walking animation's entry, which keeps the camera
        // moves in step with the walk.
        _multicamAnim.CrossFadeAnim("mainCamFlow", camAniSpeed);
        _bgAnimator.CrossFade("main", 0.1f);
    }

    private IEnumerator _DoProcessSetPoseMainAvatar()
    {
        LayeredAvatar avatar = _avatarContext.GetAvatar(0);
        SetAvatarZPosIdentical(avatar);
        var ec = avatar.EmotionAnimationController;
        // Plays "stop" once and waits its length minus 0.1 s, so "winnerCeremony0" starts slightly
        // early; for example, a 1.5 s stop switches at 1.4 s.
        float stopTime = ec.Play("stop", 0.0f, false);
        yield return new WaitForSeconds(stopTime - 0.1f);
        ec.Play("winnerCeremony0");
        yield return null;
    }

    private IEnumerator PlayWinCeremony()
    {
        PlayCameraWork();

        LayeredAvatar avatar = _avatarContext.GetAvatar(0);

        var ec = avatar.EmotionAnimationController;
        avatar.gameObject.SetActive(true);
        // The idle clip becomes the default clip and the map supplies the named clips; the
        // one-frame yield comes before "walk" is played.
        ec.Init(idle.animationClips[0], animInfoMap);
        yield return null;

        _multicamAnim.forGender = avatar.gender;
        _multicamAnim.targets.Clear();
        _multicamAnim.targets.Add(avatar.transform);

        ec.Play("walk", 0.0f, true);
        // The avatar starts 7 units back on z, facing forward, and the loop below waits for it to
        // come close to z = 0.
        avatar.transform.localPosition = new Vector3(0.0f, 0.02f, -7f);
        avatar.gameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
        avatar.SetFacialExpression("default");
        avatar.Apply(false);

        _areaParticle.SetActive(true);

        var stopSpeed = Def.animDefinition.walkSpeed[stageDirecting.walkingAni].stop;
        var duration = animInfoMap["stop"].clips[0].length;
        var needStopDistOffset = Def.animDefinition.walkSpeed[stageDirecting.walkingAni].fsDistOffset;
        // This is the distance before z = 0 at which stopping begins: stop speed times stop clip
        // length, plus an offset. For example, speed 2, length 1.5 s and offset 0.5 give 3.5, so
        // the switch fires once z passes -3.5.
        var needStopDist = stopSpeed * duration + needStopDistOffset;
        // Checked once per frame. The loop's only exit is the branch below.
        while (true)
        {
            if (avatar.transform.localPosition.z > -needStopDist)
            {
                // Cuts to camera 3, 10 or 11 (not the current one when it is among them) and
                // starts the stop-then-ceremony pose.
                DoProcessCEvent("[3,10,11]");
                this.StartCoroutine(_DoProcessSetPoseMainAvatar());
                break;
            }
            yield return null;
        }

        yield return null;
    }

    #region Callbacks
    private void OnMultiCamAnimEventActivate(string param)
    {
        // The event is a JSON object of string pairs. "cr" switches camera half the time, because
        // Random.Range(0, 2) yields 0 or 1. "c" always switches, "setPose" starts the pose, and
        // any other key is ignored.
        Dictionary<string, string> parameters = JsonMapper.Deserialize<Dictionary<string, string>>(param);
        foreach (var parameter in parameters)
        {
            switch (parameter.Key)
            {
                case "cr":
                    if (UnityEngine.Random.Range(0, 2) % 2 == 0)
                    {
                        DoProcessCEvent(parameter.Value);
                    }
                    break;
                case "c":
                    DoProcessCEvent(parameter.Value);
                    break;
                case "setPose":
                    this.StartCoroutine(_DoProcessSetPoseMainAvatar());
                    break;
            }
        }
    }
    #endregion

    private void DoProcessCEvent(string param)
    {
        List<int> cameraCodes = JsonMapper.Deserialize<List<int>>(param);

        var curCam = _multicamAnim.GetCurCamera();
        if(curCam != null && cameraCodes.Count > 1) // there is more than one camera option, so leave out the current camera.
        {
            // pick another 
            int curCon = Int32.Parse(curCam.transform.parent.name.Substring(6));
            cameraCodes.Remove(curCon);
        }

        // The number is zero-padded to three digits, so 3 becomes "Camera003". When only one code
        // is given, that camera is chosen even if it is the current one.
        _multicamAnim.SetActiveCamearaByName("Camera" + string.Format("{0:000}", cameraCodes.GetRandom()));
        // The chosen camera also becomes the avatar camera, and the avatar's eyes are set to
        // follow it.
        _avatarContext.avatarCamera = _multicamAnim.GetCurCamera();

        LayeredAvatar avatar = _avatarContext.GetAvatar(0);
        avatar.SetEyeLookAtTarget(_multicamAnim.GetCurCamera().transform);
        SetAvatarZPosIdentical(avatar);
    }

    private void SetAvatarZPosIdentical(LayeredAvatar avatar)
    {
        // Resets x to 0 and y to 0.02 but keeps z, so the avatar's progress along the walk is
        // preserved.
        avatar.transform.localPosition = new Vector3(0.0f, 0.02f, avatar.transform.localPosition.z);
    }
}
