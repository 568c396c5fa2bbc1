/*
 * Drives the gem-fever event panel. On appearing it finds the active gemFevertime event and calls
 * UpdateUI, which checks expiry and stores that event's fever definition in feverDef. UpdateUI
 * then fills the gem-usage gauge, today's fever type and the two info tables, and it runs again
 * when the server returns updated gem usage. InitLazyLoad, InitAvatar and InitBackground read
 * feverDef, so they rely on UpdateUI having assigned it first. The lazy-load step spawns one
 * female and one male avatar wearing the event set, and InitAvatar then animates and places them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BrandNewSetEventPanel : PanelContext
{
    [SerializeField]
    private AvatarContext _avatarContext;
    [SerializeField]
    private Text _eventTitle;
    [SerializeField]
    private Text _eventPeriod;
    [SerializeField]
    private Slider _sliderDiaUsage;
    [SerializeField]
    private Text _sliderText;
    [SerializeField]
    private Button _btnGetGachaTicket;
    [SerializeField]
    private GameObject _feverTypeIcon;
    [SerializeField]
    private Text _feverTypeDesc;
    [SerializeField]
    private GameObject _areaDiaEventInfoPopup;
    [SerializeField]
    private GameObject _areaFeverInfoPopup;
    /// <summary>
    /// Each pair holds the two Text cells of one "row" child of a popup table. UpdateUI fills these
    /// pairs by position.
    /// </summary>
    List<Pair<Text, Text>> _diaEventInfos = new List<Pair<Text, Text>>();
    List<Pair<Text, Text>> _feverInfos = new List<Pair<Text, Text>>();

    private string eventId;
    private GameObject promotionImg;
    private CEventDefinition.EventInfoPrototype eventDef;
    private CEventDefinition.GemFevertimePrototype feverDef;
    private CEventDefinition.FeverTimePrototype feverTypeProto;
    /// <summary>
    /// True while either info popup is open. OnHardwareBack checks it to close the popup instead of
    /// the panel.
    /// </summary>
    private bool isShowingSubPanel;

    protected override void Awake()
    {
        base.Awake();
        _avatarContext.Init();

        // Both tables are collected once here. UpdateUI later indexes them without checking their
        // size.
        FillInfoTable(_areaDiaEventInfoPopup.transform, _diaEventInfos);
        FillInfoTable(_areaFeverInfoPopup.transform, _feverInfos);
    }

    protected override IEnumerator InitLazyLoad(bool appearing)
    {
        if (appearing)
        {
            // Existing avatars are removed first, so each appearance starts with an empty avatar
            // context.
            _avatarContext.RemoveAvatarAll();

            List<AvatarDataHolder> avatarDataHolders = new List<AvatarDataHolder>();
            Dictionary<Gender, CCharacterCostumeHolder> costumeHolderMap = new Dictionary<Gender, CCharacterCostumeHolder>();
            costumeHolderMap[Gender.w] = new CCharacterCostumeHolder();
            costumeHolderMap[Gender.m] = new CCharacterCostumeHolder();
            costumeHolderMap[Gender.w].gender = Gender.w;
            costumeHolderMap[Gender.m].gender = Gender.m;
            // Each costume of the set goes to the holder for its own gender. A gender with no
            // costumes still gets an avatar, made from an empty holder.
            foreach (var pair in Def.stockDefinition_c.sSetList[feverDef.setId].costumes)
            {
                string costumeId = pair.Key;
                Gender gender = pair.Value.gender;

                CCostumeItem costumeItem = new CCostumeItem();
                costumeItem.itemId = pair.Key;
                costumeHolderMap[gender].costumes.Add(costumeItem.GetCostumeInfo());
            }

            // The female avatar is added first and the male second. InitAvatar reaches them
            // through indices 0 and 1.
            avatarDataHolders.Add(AvatarDataHolder.Make(costumeHolderMap[Gender.w],"stand"));
            avatarDataHolders.Add(AvatarDataHolder.Make(costumeHolderMap[Gender.m],"stand"));

            yield return _avatarContext.AddAvatar(avatarDataHolders);
        }
        else
        {
            yield return 0;
        }
    }
    protected override IEnumerator OnLazyLoadDone()
    {
        yield return base.OnLazyLoadDone();
        
        LayeredAvatar avatar_w = _avatarContext.GetAvatar(0);
        LayeredAvatar avatar_m = _avatarContext.GetAvatar(1);
        // Avatar setup runs as its own coroutine, so the base lazy-load completion does not wait
        // for the per-avatar frame delays.
        StartCoroutine(InitAvatar());
    }

    IEnumerator InitAvatar()
    {
        SpecialBoxSetPrototype setDef = Def.stockDefinition_c.sSetList[feverDef.setId];
        // The loop is fixed at 2 to match the two avatars added in InitLazyLoad.
        for (int i = 0; i < 2; i++)
        {
            var avatar = _avatarContext.GetAvatar(i);
            EmotionAnimationController eac = avatar.EmotionAnimationController;
            string animName = avatar.gender == Gender.w ? setDef.anim_w : setDef.anim_m;

            Dictionary<string, EmotionAnimationClipInfo> animInfoMap = null;
            AnimationClipHolder idle = null;
            NpcAniPrototype npcAni = Def.npcDefinition.npcAnis[animName];
            // This fills idle and animInfoMap from the NPC animation prototype, using "action" as
            // the name prefix. The controller starts on the first idle clip.
            npcAni.GetAnimSequence(out idle, ref animInfoMap, "action");

            eac.Init(idle.animationClips[0], animInfoMap);
            // One frame passes after Init before the sequence is started.
            yield return 0;
            // A random-type sequence gets a single name, "action0". Any other type gets one name
            // per clip, "action0" to "action{n-1}". For example, 3 clips give action0, action1 and
            // action2.
            int aniCnt = npcAni.type == NpcAniSeqType.rnd ? 1 : npcAni.ani.Count;
            List<string> aniNames = new List<string>();
            for (int j = 0; j < aniCnt; j++)
                aniNames.Add(string.Format("action{0}", j));

            avatar.EmotionAnimationController.PlaySeq(aniNames, npcAni.type, 0.5f);

            Vector3 initPos = Vector3.zero;
            Vector3 initRot = Vector3.zero;
            if (avatar.gender == Gender.w)
            {
                initPos = new Vector3(setDef.pos_w[0], setDef.pos_w[1], setDef.pos_w[2]);
                initRot = new Vector3(setDef.rot_w[0], setDef.rot_w[1], setDef.rot_w[2]);
            }
            else
            {
                initPos = new Vector3(setDef.pos_m[0], setDef.pos_m[1], setDef.pos_m[2]);
                initRot = new Vector3(setDef.rot_m[0], setDef.rot_m[1], setDef.rot_m[2]);
            }
            avatar.transform.localPosition = new Vector3(initPos.x, initPos.y, initPos.z);
            avatar.transform.localEulerAngles = initRot;

            // With root motion off, the animations cannot move the avatar away from the position
            // and rotation taken from the set definition.
            avatar.Animator.applyRootMotion = false;
        }
    }

    protected override void OnDisappearStart()
    {
        base.OnDisappearStart();
        eventId = null;
    }

    private void FillInfoTable(Transform root, List<Pair<Text, Text>> target)
    {
        // The table is found by this fixed path under the popup root.
        Transform table = root.transform.Find("frame/frame2/areaBody");
        for (int i = 0; i < table.childCount; i++)
        {
            Transform value = table.GetChild(i);
            // Only children whose names start with "row" are kept, in hierarchy order. Each row's
            // first child becomes First and its second child becomes Second.
            if (value.name.StartsWith("row"))
            {
                Pair<Text, Text> col = new Pair<Text, Text>(value.GetChild(0).GetComponent<Text>(), value.GetChild(1).GetComponent<Text>());
                target.Add(col);
            }
        }
    }

    public override bool OnHardwareBack(Action action = null)
    {
        // Back closes an open info popup and consumes the press by returning true. With no popup
        // open, the panel's normal back handling runs.
        if (isShowingSubPanel)
        {
            TurnOffSubPanels();
            return true;
        }

        return base.OnHardwareBack();
    }

    private string GetDateStringKst(DateTime utc)
    {
        // UTC is shifted by the server offset in minutes before formatting. The result is
        // year.MM.dd with a two-digit month and day, so month 3, day 7 prints as ".03.07".
        DateTime time = utc.AddMinutes(Util.ServerTimeOffsetAsMin);
        return time.Year + "." + time.Month.ToString("D2") + "." + time.Day.ToString("D2");
    }

    private string GetKstDateWithDayOfWeek(DateTime utcBase, int idx)
    {
        // The date is shifted to server time and moved idx days past the event start. It prints as
        // an unpadded month/day plus the localized weekday name, looked up by DayOfWeek with
        // Sunday as 0.
        DateTime time = utcBase.AddMinutes(Util.ServerTimeOffsetAsMin).AddDays(idx);
        return time.Month + "/" + time.Day + " " + Def.eventST.dayOfWeek[(int)time.DayOfWeek];
    }
    protected override void OnAppearStart()
    {
        base.OnAppearStart();
        
        eventId = Def.eventDefinition.GetAppliedQuizEventId(QuizEventType.gemFevertime);
        eventDef = Def.eventDefinition.events[eventId];

        UpdateUI();
        // The UI is drawn at once from cached usage and redrawn when the accumulated gem usage
        // comes back from the server. OnUncoverStart does the same.
        new Packet.AccmGemUsageUpdate().Send(r => UpdateUI());
    }

    protected override void OnUncoverStart(bool fromOpaqueFullScreen)
    {
        base.OnUncoverStart(fromOpaqueFullScreen);
        UpdateUI();
        new Packet.AccmGemUsageUpdate().Send(r => UpdateUI());
    }

    protected override void OnUncoverWithModal(PanelContext parentModalContext)
    {
        base.OnUncoverWithModal(parentModalContext);
        UpdateUI();
    }

    protected override void UpdateUIPeriodically()
    {
        UpdateUI();
    }

    private void UpdateUI()
    {
        // If the event has ended, a message box is shown and the panel closes when the box does.
        // The return skips every later step, including the feverDef assignment.
        if (eventDef.endDate < Util.SyncUtcNow) // 만료될 경우 확인
        {
            UI.ShowMessageBoxST("AlreadyExpiredBrandNewSetEvent", null, false, null, (isOk) =>
            {
                UI.Disappear(this);
            });
            return;
        }

        // This also runs on each periodic refresh, so an open info popup is closed every time
        // UpdateUI runs.
        TurnOffSubPanels();

        _eventTitle.text = ST.GetEventST(eventId);
        string kstStart = GetDateStringKst(eventDef.startDate);
        string kstEnd = GetDateStringKst(eventDef.endDate);
        _eventPeriod.text = string.Format(ST.Get("format_dateRange"), kstStart, kstEnd);

        DateTime utcNow = Util.SyncUtcNow;
        // Days since the event start, counted from the server-zone midnight. It indexes feverTimes
        // to choose today's fever type.
        int diffInDay = Util.GetDayDiffBasedOnZeroKST(eventDef.startDate, utcNow);
        feverDef = Def.eventDefinition.gemFevertime[eventId];

        int consumedGemCnt = GameData.Account.accmGemUsageInfo.GetAmt();
        int rewardCnt = GameData.Account.accmGemUsageInfo.GetRewardCnt();
        // This picks the reward tier to aim for next, clamped to the last tier. With 3 tiers, 1
        // claimed reward points to tier 1, and 3 claimed rewards point to tier 2.
        int necessaryGemCnt = Mathf.Min(rewardCnt, feverDef.gemConsumeRewards.Count - 1);
        
        // The button is enabled only while an unclaimed tier remains and the consumed gems reach
        // that tier's threshold. Once every tier is claimed, it stays disabled.
        _btnGetGachaTicket.interactable = rewardCnt < feverDef.gemConsumeRewards.Count
            && consumedGemCnt >= feverDef.gemConsumeRewards[necessaryGemCnt].gemCnt;

        _sliderText.text = string.Format(ST.Get("format_gauge"), consumedGemCnt, feverDef.gemConsumeRewards[necessaryGemCnt].gemCnt);

        // The gauge ratio compares consumed gems with the target tier's threshold, so 150 of 200
        // gives 0.75. Unity's Slider clamps values above its maximum.
        float percent = (float)consumedGemCnt / (float)feverDef.gemConsumeRewards[necessaryGemCnt].gemCnt;
        _sliderDiaUsage.value = percent;

        feverTypeProto = Def.eventDefinition.feverTime[feverDef.feverTimes[diffInDay]];
        _feverTypeDesc.text = string.Format(ST.GetFeverTimeST(feverTypeProto.type.ToString()), feverTypeProto.GetBonusCoeff().ToString());

        for (int i = 0; i < _feverTypeIcon.transform.childCount; i++)
        {
            Transform feverTypeObj = _feverTypeIcon.transform.GetChild(i);
            // Only the icon child whose name equals the current fever type's name is shown. All
            // other children are hidden.
            feverTypeObj.gameObject.SetActive(feverTypeObj.name == feverTypeProto.type.ToString());
        }

        for (int i = 0; i < feverDef.gemConsumeRewards.Count; i++)
        {
            // At most 6 reward rows are written, whatever the number of tiers.
            if (i == 6) { break; }
            _diaEventInfos[i].First.text = feverDef.gemConsumeRewards[i].gemCnt.ToString();
            _diaEventInfos[i].Second.text = string.Format(
                 ST.Get("formatBrandNewSetEventReward")
                , ST.Get(feverDef.gemConsumeRewards[i].reward.type.ToString())
                , feverDef.gemConsumeRewards[i].reward.GetAmount());
        }

        for (int i = 0; i < feverDef.feverTimes.Count; i++)
        {
            // At most 7 days of the fever schedule are shown. Each row pairs the day's date with
            // its fever text, using param[0] here instead of the bonus coefficient used for today.
            if (i == 7) { break; }
            CEventDefinition.FeverTimePrototype feverProto = Def.eventDefinition.feverTime[feverDef.feverTimes[i]];
            _feverInfos[i].First.text = GetKstDateWithDayOfWeek(eventDef.startDate, i);
            _feverInfos[i].Second.text = string.Format(ST.GetFeverTimeST(feverProto.type.ToString()), feverProto.param[0].ToString());
        }
    }

    public void OnClickDiaEventInfo()
    {
        _areaDiaEventInfoPopup.SetActive(true);
        isShowingSubPanel = true;
    }

    public void OnClickFeverTimeInfo()
    {
        _areaFeverInfoPopup.SetActive(true);
        isShowingSubPanel = true;
    }
    public void OnClickGoToShop()
    {
        UI.Appear<SpecialBoxPanel>();
    }

    public void OnClickFeverTimeGoDirect()
    {
        // Opens the screen that matches today's fever type. A type not listed here throws.
        switch (feverTypeProto.type)
        {
            case CEventDefinition.FeverTimePrototype.FeverType.adMoney:
                UI.Appear<AuditionMainPanel>();
                break;
            case CEventDefinition.FeverTimePrototype.FeverType.ctMoney:
                UI.Appear<ContestMainPanel>();
                break;
            case CEventDefinition.FeverTimePrototype.FeverType.material:
                UI.Appear<SingleModePanel>();
                break;
            case CEventDefinition.FeverTimePrototype.FeverType.monthlyReward:
                UI.Appear<AssetPurchaseDialog>(p =>
                {
                    p.Init(RewardType.gem);
                });
                break;
            case CEventDefinition.FeverTimePrototype.FeverType.ptMoney:
                UI.Appear<PictorialMainPanel>();
                break;
            case CEventDefinition.FeverTimePrototype.FeverType.roulette:
                UI.Appear<RouletteGetPanel>();
                break;
            case CEventDefinition.FeverTimePrototype.FeverType.vipReward:
                UI.Appear<MyStatusDialog>(p =>
                {
                    p.OnClickVipInfo();
                });
                break;
            default:
                throw new Exception("unhandled " + feverTypeProto.type);
        }
    }


    public void OnClickGetGachaTicket()
    {
        // Eligibility is checked locally before any request. If the reward is not receivable, only
        // a notice is shown.
        bool isReceivableReward = GameData.EventInfo.IsEventRewardReceivable(eventId);
        if (!isReceivableReward)
        {
            OverlayIconManager.Instance.ShowSimpleNoticeST("NotEnoughAccmGemUsage");
            return;
        }

        new Packet.BrandNewSetEventRewardGet(eventId).Send(r =>
        {
            // UpdateUI sits inside the loop, so it runs once for each returned reward, after that
            // reward's animation starts.
            foreach (CReward item in r.rewards)
            {
                UI.instance.effectCanvas.StartAnimation(item, _btnGetGachaTicket.gameObject);
                UpdateUI();
            }
        });
    }

    private void TurnOffSubPanels()
    {
        _areaDiaEventInfoPopup.SetActive(false);
        _areaFeverInfoPopup.SetActive(false);
        isShowingSubPanel = false;
    }

    public override void InitBackground()
    {
        _bgName = Def.stockDefinition_c.sSetList[feverDef.setId].backImg;
        // If the set's background name ends in 't', that character is dropped before the base
        // loader uses _bgName.
        if (_bgName[_bgName.Length - 1] == 't')
            _bgName = _bgName.Substring(0, _bgName.Length - 1);

        base.InitBackground();

        // The loaded background's "bg" child is resized to 1920 by 1920 after base loading.
        _bg.transform.Find("bg").GetComponent<RectTransform>().sizeDelta
            = new Vector2(1920, 1920);
    }
}
