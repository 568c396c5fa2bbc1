/*
 * Drives the drop-event main screen. Init loads the event's definition, the player's event state
 * and the drop reward data, and fills every label and token icon from them. OnAppearStart calls
 * Init with the applied drop event's id, and the other members read the three fields it sets.
 * InitLazyLoad builds one costume avatar per reward set, and OnLazyLoadDone poses and animates the
 * first two. The click handlers check tokens or tickets locally, send a packet, and redraw labels
 * from eventInfo when the reply arrives.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class DropEventMainPanel : PanelContext 
{
    #region SerializeField
    [SerializeField] private AvatarContext   _avatarContext;
    [SerializeField] private Text            _labelTitle;
    [SerializeField] private Text            _labelEventTokenCnt;
    [SerializeField] private Text            _labelPeriod;

    [SerializeField] private Text            _labelPurchaseTokenCnt1;
    [SerializeField] private Text            _labelPurchaseTokenCnt2;

    [SerializeField] private RawImage        _ptIcon1;
    [SerializeField] private RawImage        _ptIcon2;
    [SerializeField] private RawImage        _ptIcon3;

    [SerializeField] private RawImage        _ptIconDrop1;
    [SerializeField] private RawImage        _ptIconDrop2;

    [SerializeField] private Text            _labelDropTokenCntTitle;
    [SerializeField] private Text            _labelDropTokenCnt;

    [SerializeField] private Text            _labelRemainCombCnt;
    [SerializeField] private Text            _labelCombBtn;

    [SerializeField] private Text            _labelCombCost;

    [SerializeField] private Text            _labelSetName1;
    [SerializeField] private Text            _labelSetName2;
    #endregion


    #region member variable
    /// <summary>
    /// Player-side state of the event, such as token counts and combine tickets; replaced in Init
    /// and again after a ticket reset.
    /// </summary>
    private CEventInfo.EventDropTypeInfo           eventInfo;
    /// <summary>
    /// Event definition; only its start and end dates are read, for the period label.
    /// </summary>
    private CEventDefinition.EventInfoPrototype    eventDef;
    /// <summary>
    /// Drop reward data: reward sets with price, currency and set id, stage-drop and combine token
    /// info, the daily ticket count, the reset price and the background image.
    /// </summary>
    private CEventDefinition.DropEventPrototype    rewardInfo;
    #endregion

    protected override void Awake()
    {
        base.Awake();

        _avatarContext.Init(0, false, 0, 0);
    }

    public override bool IsLogicalMasterPanel(){ return true; }


    /// <summary>
    /// Each appearance reloads everything for whichever drop event is currently applied.
    /// </summary>
    protected override void OnAppearStart()
    {
        base.OnAppearStart();

        this.Init(Def.eventDefinition.GetAppliedQuizEventId(QuizEventType.drop));

    }

    /// <summary>
    /// Only the first set's token count is redrawn when the panel is uncovered; the other labels
    /// keep their values from the last Init.
    /// </summary>
    protected override void OnUncoverStart(bool fromOpaqueFullScreen)
    {
        base.OnUncoverStart(fromOpaqueFullScreen);

        _labelEventTokenCnt.text = eventInfo.GetTokenCnt(rewardInfo.rewardSetList[0].currency).ToString() + ST.Get("unit_ea");

    }
   
    /// <summary>
    /// Avatars are built only on appearance. Each reward set becomes one avatar whose gender comes
    /// from the set's first costume and whose outfit is every costume in that set, in the "stand"
    /// pose.
    /// </summary>
    protected override IEnumerator InitLazyLoad(bool appearing)
    {
        if (appearing)
        {
           // Avatars from an earlier appearance are cleared first, so there is still one avatar
           // per set.
           _avatarContext.RemoveAvatarAll();

            List<AvatarDataHolder> holders = new List<AvatarDataHolder>();
            for(int i = 0; i < rewardInfo.rewardSetList.Count; ++i)
            {
                CCharacterCostumeHolder holder = new CCharacterCostumeHolder();
                CEventDefinition.EventBoxSetPrototype setDef = Def.eventDefinition.qSetList[rewardInfo.rewardSetList[i].setId];
                holder.gender = setDef.costumes[setDef.costumes.GetFirstKey()].gender;
                foreach (KeyValuePair<string, CostumePrototype> pair in Def.eventDefinition.qSetList[rewardInfo.rewardSetList[i].setId].costumes)
                {
                    CCostumeItem           ci  = new CCostumeItem();
                    ci.itemId                  = pair.Key;
                    holder.costumes.Add(ci.GetCostumeInfo());
                }
                holders.Add(AvatarDataHolder.Make(holder, "stand", false));

            }
            yield return _avatarContext.AddAvatar(holders );
        }
        else
        {
            // Nothing to load when not appearing; the coroutine yields once and ends.
            yield return 0;
        }
    }

    /// <summary>
    /// Handles exactly two avatars, pairing avatar i with reward set i in the order InitLazyLoad
    /// added them, so it needs at least two sets and two avatars.
    /// </summary>
    protected override IEnumerator OnLazyLoadDone()
    {
        yield return base.OnLazyLoadDone();

        for(int i = 0; i < 2; ++i)
        {
            CEventDefinition.EventBoxSetPrototype setDef = Def.eventDefinition.qSetList[rewardInfo.rewardSetList[i].setId];
            LayeredAvatar avatar = _avatarContext.GetAvatar(i);
            var eac =  avatar.EmotionAnimationController;
            var animName = setDef.anim;

            var animInfoMap = default(Dictionary<string, EmotionAnimationClipInfo>);
            var idle = default(AnimationClipHolder);
            var npcAni = Def.npcDefinition.npcAnis[animName];
            npcAni.GetAnimSequence(out idle, ref animInfoMap, "action", false);

            // The emotion controller starts on the first idle clip of the set's NPC animation
            // sequence.
            eac.Init(idle.animationClips[0], animInfoMap);

            // Waits one step after the controller is set up before queuing the sequence.
            yield return 0;

            // A random-type sequence queues one name, action0; any other type queues one per
            // entry, so three entries give action0, action1 and action2.
            int aniCnt = (npcAni.type == NpcAniSeqType.rnd) ? 1 : npcAni.ani.Count;
            List<string> aniNames = new List<string>();
            for (int j = 0; j < aniCnt; j++)
            {
                aniNames.Add(string.Format("action{0}", j));
            }
            avatar.EmotionAnimationController.PlaySeq(aniNames, npcAni.type);

            Vector3 initPos = Vector3.zero;
            Vector3 initRot = Vector3.zero;
            // Women use pos_w and rot_w, every other gender pos_m and rot_m; each array holds x, y
            // and z at indexes 0 to 2, and rotation is in Euler degrees.
            if(avatar.gender == Gender.w)
            {
                initPos = new Vector3(setDef.pos_w[0], setDef.pos_w[1], setDef.pos_w[2]);
                initRot = new Vector3(setDef.rot_w[0], setDef.rot_w[1], setDef.rot_w[2]);
            }
            else
            {
                initPos = new Vector3(setDef.pos_m[0], setDef.pos_m[1], setDef.pos_m[2]);
                initRot = new Vector3(setDef.rot_m[0], setDef.rot_m[1], setDef.rot_m[2]);
            }

            avatar.transform.localPosition = initPos;
            avatar.transform.localEulerAngles = initRot;
            // Root motion is off so the playing clips do not move the avatar away from the
            // position just set.
            avatar.Animator.applyRootMotion = false;


        }
    }
    /// <summary>
    /// Needs at least two reward sets, one stage-drop token id and one combine entry, since each is
    /// read by a fixed index. Prices show as "x 30" and the combine cost as "-30" for a value of
    /// 30.
    /// </summary>
    public void Init(string eventId)
    {
        eventDef                            = Def.eventDefinition.events[eventId];
        eventInfo                           = GameData.EventInfo.GetCurrentDropEventInfo(eventId);
        rewardInfo                          = Def.eventDefinition.drop[eventId];
        
        _labelTitle.text                    = ST.GetEventST(eventId);
        _labelEventTokenCnt.text            = eventInfo.GetTokenCnt(rewardInfo.rewardSetList[0].currency).ToString() + ST.Get("unit_ea");

        _labelPurchaseTokenCnt1.text        = "x " + rewardInfo.rewardSetList[0].price.ToString();
        _labelPurchaseTokenCnt2.text        = "x " + rewardInfo.rewardSetList[1].price.ToString();

        _ptIcon1.texture                    = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, rewardInfo.GetIconNameByTokenId(rewardInfo.rewardSetList[0].currency));
        _ptIcon2.texture                    = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, rewardInfo.GetIconNameByTokenId(rewardInfo.rewardSetList[0].currency));
        _ptIcon3.texture                    = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, rewardInfo.GetIconNameByTokenId(rewardInfo.rewardSetList[1].currency));

        _ptIconDrop1.texture                = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, rewardInfo.GetIconNameByTokenId(rewardInfo.GetStageDropTokenIds()[0]));
        _ptIconDrop2.texture                = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, rewardInfo.GetIconNameByTokenId(rewardInfo.GetStageDropTokenIds()[0]));

        _labelDropTokenCntTitle.text        = string.Format(ST.Get("DropEventMain_EventTokenAmountTitleFormat"), ST.GetEventTokenST(rewardInfo.GetStageDropTokenIds()[0]));
        _labelDropTokenCnt.text             = eventInfo.GetTokenCnt(rewardInfo.GetStageDropTokenIds()[0]).ToString();

        // Remaining combines over the daily allowance: 2 left of 5 shows "2/5".
        _labelRemainCombCnt.text            = string.Format("{0}/{1}", eventInfo.GetTicket(), rewardInfo.dayGetTicket);
        _labelCombBtn.text                  = string.Format(ST.Get("DropEventMain_BtnCombFormat"), (ST.GetEventTokenST(rewardInfo.rewardSetList[0].currency)));

        // Dates are converted to server-local time. The period format receives the start year,
        // month and day, then the end year, month and day.
        DateTime startTime                  = Util.GetServerLocalDateTime(eventDef.startDate);
        DateTime endTime                    = Util.GetServerLocalDateTime(eventDef.endDate);
        _labelPeriod.text                   = string.Format(ST.Get("DropEventMain_Period"), startTime.Year, startTime.Month, startTime.Day, endTime.Year, endTime.Month, endTime.Day);

        _labelSetName1.text                 = ST.GetCostumeSetName(rewardInfo.rewardSetList[0].setId);
        _labelSetName2.text                 = ST.GetCostumeSetName(rewardInfo.rewardSetList[1].setId);

        // The first combine entry's first drop string is split on underscores: index 1 is the
        // material token id, read in OnClickCombine, and index 2 is the cost, so "x_tok_30" gives
        // 30. A non-numeric part makes int.Parse throw.
        int cost = int.Parse(rewardInfo.GetCombTokendropInfos()[0].dropInfo[0].Split('_')[2]);
        _labelCombCost.text                 = "-" + cost.ToString();

    }

    /// <summary>
    /// Uses the event's own background image, then sizes the child named bg to 1920 by 1920.
    /// </summary>
    public override void InitBackground()
    {
        _bgName = rewardInfo.backImg;
        base.InitBackground();
        _bg.transform.Find("bg").GetComponent<RectTransform>().sizeDelta = new Vector2(1920,1920);
    }

    #region Callback Function
    /// <summary>
    /// The counter holds how many of the set's costumes are in none of owned items, other-gender
    /// items or pending messenger rewards. Zero means the whole set is already held, so nothing is
    /// sent.
    /// </summary>
    public void OnClickPurchase(int index)
    {
        int purchased = 0;
        foreach (string costumeId in Def.eventDefinition.qSetList[rewardInfo.rewardSetList[index].setId].costumes.Keys)
        {
            if (!GameData.Items.HaveItemByItemId(costumeId) && !GameData.OtherGenderItems.HaveItemByItemId(costumeId) && !GameData.RemainMessengerRewards.HasRewardByCostumeId(costumeId))
            {
                ++purchased;
            }
        }

        if (purchased == 0)
        {
            OverlayIconManager.Instance.ShowSimpleNoticeST("AlreadyAllSetPurchase");
            return;
        }

        // The local token check stops a request the player cannot pay for: with a price of 30 and
        // 20 tokens, it returns here.
        if (eventInfo.GetTokenCnt(rewardInfo.rewardSetList[index].currency) < rewardInfo.rewardSetList[index].price)
        {
            OverlayIconManager.Instance.ShowSimpleNoticeST("NotEnoughQuizEventPt");
            return;
        }


        new Packet.DropEventBoxPurchase(eventInfo.eventId, index).Send(
            (Packet.DropEventBoxPurchase.ReceiveData d) =>
            {
                UI.Appear<SimpleRewardGetPanel>(p =>
                {
                    p.Init(d.rewards, RewardFromType.DropEventBoxPurchase, true);
                });
                
                // Only the first set's currency count is redrawn after the reward panel is asked
                // to appear.
                _labelEventTokenCnt.text = eventInfo.GetTokenCnt(rewardInfo.rewardSetList[0].currency).ToString() + ST.Get("unit_ea");
            });
    }

    /// <summary>
    /// Opens the set preview with the set id and every costume id in that set.
    /// </summary>
    public void OnClickViewList(int index)
    {
        UI.Appear<SetViewDialog>(p =>
        {
            p.Init(rewardInfo.rewardSetList[index].setId, new List<string>(Def.eventDefinition.qSetList[rewardInfo.rewardSetList[index].setId].costumes.Keys));

        });
    }

    /// <summary>
    /// The probability page address is read from general definitions under urlGachaProbLuckyBox and
    /// opened through the native provider.
    /// </summary>
    public void OnClickShowGachaTable()
    {
        string url = Def.generalDefinition.url["urlGachaProbLuckyBox"];
        PhoneInterface.nativeProvider.ShowWebPage(url);
    }

    /// <summary>
    /// Checks the remaining tickets and the material tokens locally, then sends the combine request
    /// for the first combine entry.
    /// </summary>
    public void OnClickCombine()
    {
        if (eventInfo.GetTicket() == 0)
        {
            OverlayIconManager.Instance.ShowSimpleNotice(ST.Get("NotEnoughRemainCombineCnt"));
            return;
        }

        string materialTokenId = rewardInfo.GetCombTokendropInfos()[0].dropInfo[0].Split('_')[1];
        int cost = int.Parse(rewardInfo.GetCombTokendropInfos()[0].dropInfo[0].Split('_')[2]);
        if (eventInfo.GetTokenCnt(materialTokenId) < cost)
        {
            OverlayIconManager.Instance.ShowSimpleNotice(string.Format(ST.Get("NotEnoughMaterialToken"), ST.GetEventTokenST(materialTokenId)));
            return;
        }

        // Input stays blocked until the reply callback unblocks it, so a second tap cannot send
        // another combine meanwhile.
        UI.BlockInput();

        new Packet.EventTokenCombine(eventInfo.eventId, rewardInfo.GetCombTokendropInfos()[0].id).Send((Packet.EventTokenCombine.ReceiveData d) =>
        {
            UI.Appear<SimpleRewardGetPanel>(p =>
            {
                p.Init(d.rewards, RewardFromType.Event, true);
            });
            // Re-running Init redraws every label, tickets and token counts included, from the
            // event state after the combine.
            Init(eventInfo.eventId);
            UI.UnblockInput();
        });
    }

    /// <summary>
    /// A reset is offered only when no tickets remain. If the asset check passes, a message box
    /// shows the currency and amount, and the ticket purchase is sent only when the player
    /// confirms.
    /// </summary>
    public void OnClickResetCombineCnt()
    {
        if (eventInfo.GetTicket() > 0)
        {
            OverlayIconManager.Instance.ShowSimpleNotice(ST.Get("remainTicketExist"));
            return;
        }

        if(GameData.EnsureAssetEnough(rewardInfo.resetTicketPrice.currency, rewardInfo.resetTicketPrice.actual))
        {
            UI.ShowMessageBox(ST.Get("titleResetCombineCntConfirm"), 
                              string.Format(
                                  ST.Get("textResetCombineCntConfirm"), 
                                  ST.Get(rewardInfo.resetTicketPrice.currency.ToString()),
                                  rewardInfo.resetTicketPrice.actual),
                                  ST.Get("reset"), () =>
                                  {
                                      new Packet.QuizEventTicketPurchase(eventInfo.eventId).Send((Packet.QuizEventTicketPurchase.ReceiveData d) =>
                                      {
                                          // The event state is fetched again before the ticket
                                          // count is read, so the label reflects the state the
                                          // purchase left.
                                          eventInfo = GameData.EventInfo.GetCurrentDropEventInfo(eventInfo.eventId);
                                          _labelRemainCombCnt.text = string.Format("{0}/{1}", eventInfo.GetTicket(), rewardInfo.dayGetTicket);
                                      });
                                  }, 
                                  ST.Get("cancel"), null);
        }
    }


    #endregion
}
