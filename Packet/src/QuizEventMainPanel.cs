/*
 * Shows the main screen of a quiz event and acts on its buttons. Init looks up the event, the
 * player's quiz state and the reward table by event id, and fills the title, point and ticket
 * counts, the prices and the remaining-time counter. Init must run before the lazy-load steps and
 * InitBackground, because those read rewardInfo. The lazy load builds one avatar per reward set
 * from that set's costumes, and OnLazyLoadDone then places and animates the first two. The buttons
 * buy a reward set, list its costumes, buy tickets, or open the contest or pictorial quiz panel,
 * depending on the reward table's quiz type.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuizEventMainPanel : PanelContext
{
    /// <summary>
    /// Player's state for the event: point count, ticket count and event id. The labels are read
    /// from it again in OnUncoverStart and after a purchase, so they follow its changes.
    /// </summary>
    private CEventInfo.EventQuizTypeInfo eventInfo;
    private CEventDefinition.EventInfoPrototype eventDef;
    /// <summary>
    /// Reward table for the event: quiz type, point icon, background image, and the reward sets
    /// with their cost and set id. Code here indexes sets 0 and 1 directly.
    /// </summary>
    private CEventDefinition.QuizRewardPrototype rewardInfo;

    [SerializeField] private AvatarContext _avatarContext;

    [SerializeField] private Text _labelTitle;
    [SerializeField] private Text _labelEventTokenCnt;
    [SerializeField] private RemainTimeCounter _textRemainTime;

    [SerializeField] private Text _labelPurchaseTokenCnt1;
    [SerializeField] private Text _labelPurchaseTokenCnt2;

    [SerializeField] private RawImage _ptIcon1;
    [SerializeField] private RawImage _ptIcon2;
    [SerializeField] private RawImage _ptIcon3;
    [SerializeField] private Text _ticketCntText;

    protected override void Awake()
    {
        base.Awake();
        _avatarContext.Init();
    }

    public override bool IsLogicalMasterPanel() { return true; }

    protected override void OnAppearStart()
    {
        base.OnAppearStart();
        // The applied event id of type quiz selects every table this panel reads.
        Init(Def.eventDefinition.GetAppliedQuizEventId(QuizEventType.quiz));
    }

    /// <summary>
    /// Re-reads the point and ticket counts when the panel is uncovered, so points or tickets spent
    /// or gained on a panel opened over it show up here.
    /// </summary>
    protected override void OnUncoverStart(bool fromOpaqueFullScreen)
    {
        base.OnUncoverStart(fromOpaqueFullScreen);

        _labelEventTokenCnt.text = eventInfo.cnt + ST.Get("unit_ea");
        _ticketCntText.text = eventInfo.GetTicket().ToString();
    }

    protected override IEnumerator InitLazyLoad(bool appearing)
    {
        if (appearing == true)
        {
            // Clears earlier avatars so that repeated appearances don't stack models.
            _avatarContext.RemoveAvatarAll();

            List<AvatarDataHolder> avatarDataHolders = new List<AvatarDataHolder>();
            // Builds one avatar per reward set. The gender comes from the set's first costume, and
            // every costume id in the set is added to the holder.
            for (int i = 0; i < rewardInfo.rewardSetList.Count; ++i)
            {
                CCharacterCostumeHolder holder = new CCharacterCostumeHolder();
                CEventDefinition.EventBoxSetPrototype proto = Def.eventDefinition.qSetList[rewardInfo.rewardSetList[i].setId];
                holder.gender = proto.costumes[proto.costumes.GetFirstKey()].gender;

                foreach (var entry in Def.eventDefinition.qSetList[rewardInfo.rewardSetList[i].setId].costumes)
                {
                    string costumeKind = entry.Key;
                    CCostumeItem item = new CCostumeItem();
                    item.itemId = entry.Key;
                    holder.costumes.Add(item.GetCostumeInfo());
                }
                avatarDataHolders.Add(AvatarDataHolder.Make(holder, "stand", false));
            }

            // OnLazyLoadDone later fetches these avatars by index 0 and 1 and pairs them with
            // reward sets 0 and 1.
            yield return _avatarContext.AddAvatar(avatarDataHolders, false);
        }
        else
        {
            yield return 0;
        }
    }

    protected override IEnumerator OnLazyLoadDone()
    {
        yield return base.OnLazyLoadDone();

        // Only the first two reward sets are staged, which needs at least two sets and two loaded
        // avatars.
        for (int i = 0; i < 2; i++)
        {
            var setDef = Def.eventDefinition.qSetList[rewardInfo.rewardSetList[i].setId];

            LayeredAvatar ava = _avatarContext.GetAvatar(i);
            EmotionAnimationController controller = ava.EmotionAnimationController;

            string aniName = setDef.anim;

            Dictionary<string, EmotionAnimationClipInfo> aniInfoMap = null;
            AnimationClipHolder idle = null;
            NpcAniPrototype npcAni = Def.npcDefinition.npcAnis[aniName];
            // Fills idle and aniInfoMap from the set's animation entry using the "action" prefix;
            // the first idle clip becomes the controller's base clip.
            npcAni.GetAnimSequence(out idle, ref aniInfoMap, "action");
            controller.Init(idle.animationClips[0], aniInfoMap);
            yield return 0; // need for apply new animator.

            // A random-type sequence gets one name, action0. Other types get one name per clip, so
            // three clips give action0, action1 and action2.
            int aniCnt = npcAni.type == NpcAniSeqType.rnd ? 1 : npcAni.ani.Count;
            List<string> sequenceNames = new List<string>();
            
            Vector3 initPos = Vector3.zero;
            Vector3 initRot = Vector3.zero;

            for (int k = 0; k < aniCnt; k++)
            {
                sequenceNames.Add(string.Format("action{0}", k));
            }

            // Position and rotation come from the set definition, which holds a separate triple of
            // each for the avatar's gender.
            if (ava.gender == Gender.w)
            {
                initPos = new Vector3(setDef.pos_w[0], setDef.pos_w[1], setDef.pos_w[2]);
                initRot = new Vector3(setDef.rot_w[0], setDef.rot_w[1], setDef.rot_w[2]);
            }
            else
            {
                initPos = new Vector3(setDef.pos_m[0], setDef.pos_m[1], setDef.pos_m[2]);
                initRot = new Vector3(setDef.rot_m[0], setDef.rot_m[1], setDef.rot_m[2]);
            }

            ava.EmotionAnimationController.PlaySeq(sequenceNames, npcAni.type);
            ava.transform.localPosition = initPos;
            ava.transform.localEulerAngles = initRot;
            // Root motion is turned off so that the played clips can't move the avatar away from
            // the position set just above.
            ava.Animator.applyRootMotion = false;
        }
    }

    public void Init(string eventId)
    {
        eventDef = Def.eventDefinition.events[eventId];
        eventInfo = GameData.EventInfo.GetCurrentQuizEventInfo(eventId);
        rewardInfo = Def.eventDefinition.quizRewards[eventId];

        // The title text depends on whether the reward table marks the event as pictorial or as
        // contest.
        _labelTitle.text = ST.Get(rewardInfo.qType == CEventDefinition.ContentType.pictorial ? "QuizEventMain_PictorialQuiz" : "QuizEventMain_ContestQuiz");
        _labelEventTokenCnt.text = eventInfo.cnt + ST.Get("unit_ea");
        _labelPurchaseTokenCnt1.text = "x " + rewardInfo.rewardSetList[0].cost.ToString();
        _labelPurchaseTokenCnt2.text = "x " + rewardInfo.rewardSetList[1].cost.ToString();
        // All three point icons share one texture, loaded from the asset bundle by the reward
        // table's icon name.
        _ptIcon3.texture = _ptIcon2.texture = _ptIcon1.texture = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, rewardInfo.ptIcon);
        _ticketCntText.text = eventInfo.GetTicket().ToString();
        // The counter runs to the event end date and formats the remaining span on each update.
        // When time runs out it shows an event-closed message, and its callback closes this panel.
        _textRemainTime.Init(eventDef.endDate, (span, t) =>
        {
            t.text = string.Format(ST.Get("remainTimeStringFormat"), ST.GetFormattedRemainTime(span));
        }, delegate (Text t)
        {
            UI.ShowMessageBoxST("EventClose", null, false, null, (callback) =>
            {
                UI.Disappear(this);
            });
        });
    }

    public override void InitBackground()
    {
        _bgName = rewardInfo.backImg;
        base.InitBackground();
        // Forces the background image to 1920 by 1920 after the base class builds it.
        _bg.transform.Find("bg").GetComponent<RectTransform>().sizeDelta = new Vector2(1920f, 1920f);
    }

    #region Input event

    /// <summary>
    /// ownItemCnt counts the set's costumes that are in neither item list and are not waiting as a
    /// pending reward. Zero means the player already has the whole set, so no request is sent.
    /// </summary>
    public void OnClickPurchase(int index)
    {
        int ownItemCnt = 0;
        foreach (var entry in Def.eventDefinition.qSetList[rewardInfo.rewardSetList[index].setId].costumes)
        {
            string costumeId = entry.Key;
            if (GameData.Items.HaveItemByItemId(costumeId) == false && GameData.OtherGenderItems.HaveItemByItemId(costumeId) == false && GameData.RemainMessengerRewards.HasRewardByCostumeId(costumeId) == false)
            {
                ++ownItemCnt;
            }
        }

        if (ownItemCnt == 0)
        {
            OverlayIconManager.Instance.ShowSimpleNoticeST("AlreadyAllSetPurchase");
            return;
        }

        // Points are checked on the client before sending, against the chosen set's own cost.
        if (eventInfo.cnt < rewardInfo.rewardSetList[index].cost)
        {
            OverlayIconManager.Instance.ShowSimpleNoticeST("NotEnoughQuizEventPt");
            return;
        }

        // On success the reward panel opens with the returned rewards, and the point label is
        // refreshed from eventInfo.
        new Packet.QuizEventBoxPurchase(eventInfo.eventId, index).Send(
            (d) =>
        {
            UI.Appear<SimpleRewardGetPanel>((p) =>
            {
                p.Init(d.rewards, RewardFromType.QuizEventBoxPurchase, true);
            }, null, null, true);

            _labelEventTokenCnt.text = eventInfo.cnt + ST.Get("unit_ea");
        });
    }

    public void OnClickViewList(int index)
    {
        UI.Appear<SetViewDialog>((p) =>
        {
            // The dialog gets the set id and a copy of that set's costume ids.
            p.Init(rewardInfo.rewardSetList[index].setId, new List<string>(Def.eventDefinition.qSetList[rewardInfo.rewardSetList[index].setId].costumes.Keys));
        }, null, null, true);
    }

    public void OnClickStart()
    {
        // Contest opens the contest panel; any other quiz type opens the pictorial panel.
        if (rewardInfo.qType == CEventDefinition.ContentType.contest)
        {
            UI.Appear<QuizEventContestPanel>((p) =>
            {
                p.Init(eventInfo.eventId);
            }, null, null, true);
        }
        else
        {
            UI.Appear<QuizEventPictorialPanel>((p) =>
            {
                p.Init(eventInfo.eventId);
            }, null, null, true);
        }
    }

    public void OnClickTicketPurchase()
    {
        // The second callback refreshes the ticket label when the dialog is done, so tickets
        // bought there show here.
        UI.Appear<QuizEventTicketPurchaseDialog>(
            (p) =>
            {
                p.Init(eventInfo.eventId, rewardInfo, false, this);
            },
            (p) =>
            {
                _ticketCntText.text = eventInfo.GetTicket().ToString();
            },
            null,
            true);
    }

    public void OnClickShowGachaTable()
    {
        UI.ShowMessageBoxST("GachaTableInfo", null, false, null, null, false);
    }

    #endregion

}
