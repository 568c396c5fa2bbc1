/*
 * Shows a login-event popup. Init spawns the event's promotion prefab under _prefabRoot, wires its
 * buttons and fills its reward grid from the reward list and the player's claim count. Lazy
 * loading then builds one avatar per listed NPC. OnLazyLoadDone animates each avatar and copies
 * the pose of any "avatarN" marker in the prefab. Claiming sends a request and shows a reward
 * panel, and closing that panel rebuilds the grid. Init must run before lazy loading and
 * InitBackground, since both read eventInfo and eventDef.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class EventPopupPanel : PanelContext
{
    [SerializeField] public AvatarContext _avatarContext;
    [SerializeField] private GameObject _prefabRoot;

    private CEventDefinition.EventInfoPrototype eventDef;
    public CEventInfo.EventLoginTypeInfo eventInfo;
    ListItemSource items_reward;
    UIGridEx gridEx;
    /// <summary>
    /// Spawned prefab instance, returned to the pool in OnDisappearFinish.
    /// </summary>
    GameObject popup;

    protected override void Awake()
    {
        base.Awake();
        _avatarContext.Init(0, false, 0, 0);
    }

    public override bool IsLogicalMasterPanel()
    {
        return true;
    }

    protected override void OnDisappearFinish()
    {
        base.OnDisappearFinish();

        if (popup != null)
        {
            ObjectPool.Unspawn(popup);
        }
    }

    public void Init(CEventDefinition.EventInfoPrototype eventDef, string eventId)
    {
        this.eventDef = eventDef;
        this.eventInfo = GameData.EventInfo.GetLoginEventInfo(eventId);

        // Old children are cleared before the new prefab is spawned, so only one popup sits under
        // _prefabRoot.
        UIHelper.ClearChildren(_prefabRoot.transform);
        popup = ObjectPool.SpawnFromAssetBundleTo(eventDef.promotionImg, _prefabRoot.transform);

        var rewardButton = popup.transform.Find("Reward Button").GetComponent<Button>();
        // Removing listeners first keeps handlers from an earlier Init on the same button from
        // stacking.
        rewardButton.onClick.RemoveAllListeners();
        rewardButton.onClick.AddListener(OnClickReward);

        var closeButton = popup.transform.Find("Close Button").GetComponent<Button>();
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(OnClickBack);

        items_reward = popup.transform.Find("reward/grid-reward").GetComponent<ListItemSource>();
        items_reward.Binder = delegate(int indexer, ListItemContext go, object dataObject)
        {
            var litem = go as EventRewardListItemContext;
            litem.data = (EventRewardListItemContext.DataPrototype)dataObject;
            // Rows can also trigger the same claim request as the reward button.
            litem.onClickGetRewardHandler = OnClickReward;
        };

        // The description label is optional in the prefab and is filled only when it exists.
        if (popup.transform.Find("l-desc") != null)
        {
            Text popupDesc = popup.transform.Find("l-desc").GetComponent<Text>();
            popupDesc.text = ST.GetEventST(eventDef.eventDescId, null);
        }

        items_reward.Clear();
        var rewards = Def.eventDefinition.loginEventRewards[eventId].eventRewards;
        for (int loop = 0; loop < rewards.Count; loop++)
        {
            // Rows are numbered from 1. Rows below the claim count are marked claimed, and only
            // the row at index cnt can be claimable. With cnt 2, rows 1 and 2 are claimed and row
            // 3 is claimable when a reward is receivable.
            items_reward.Add(new EventRewardListItemContext.DataPrototype(rewards[loop], loop + 1, false, RewardFromType.Event,
                                                                          loop < eventInfo.cnt,
                                                                          GameData.EventInfo.IsEventRewardReceivable(eventInfo.eventId) && loop == eventInfo.cnt,
                                                                          false));
        }
        gridEx = popup.transform.Find("reward/grid-reward").GetComponent<UIGridEx>();

        UpdateUI();
    }

    private void UpdateUI()
    {
        // Centers the grid on index cnt, the first unclaimed reward.
        gridEx.SetCenterItemByIndex(eventInfo.cnt, 0.01f);

        var rewardButton = popup.transform.Find("Reward Button").GetComponent<Button>();
        rewardButton.interactable = GameData.EventInfo.IsEventRewardReceivable(eventInfo.eventId);
        // The label shows a 1-based reward number, so a current index of 0 displays as 1.
        rewardButton.transform.Find("Enable/Text").GetComponent<Text>().text = string.Format(ST.Get("loginEventRewardBtnFormat"), eventInfo.GetCurrentRewardIdx() + 1);
        rewardButton.transform.Find("Disable/Text").GetComponent<Text>().text = string.Format(ST.Get("loginEventRewardBtnFormat"), eventInfo.GetCurrentRewardIdx() + 1);
    }

    public void OnClickReward()
    {
        // Input stays blocked until the server responds.
        UI.BlockInput();
        new Packet.EventRewardGet(eventInfo.type, eventInfo.eventId).Send((r) =>
        {
            // Re-reads the event state so cnt reflects the claim before the grid is rebuilt.
            eventInfo = GameData.EventInfo.GetLoginEventInfo(eventInfo.eventId);
            UI.UnblockInput();
            UI.Appear<SimpleRewardGetPanel>((panel) =>
            {
                panel.Init(r.rewards, RewardFromType.Event, true);
            }, (panel) =>
            {
                // Runs when the reward panel closes. It rebuilds the rows exactly as Init does,
                // using the updated cnt.
                items_reward.Clear();
                var rewards = Def.eventDefinition.loginEventRewards[eventInfo.eventId].eventRewards;
                for (int loop = 0; loop < rewards.Count; loop++)
                {
                    items_reward.Add(new EventRewardListItemContext.DataPrototype(rewards[loop], loop + 1, false, RewardFromType.Event,
                                     loop < eventInfo.cnt,
                                     GameData.EventInfo.IsEventRewardReceivable(eventInfo.eventId) && loop == eventInfo.cnt,
                                     false));
                }
                UpdateUI();
            }, null, true);

            // 新規でゲームをはじめた人向けのプッシュ設定
            if (eventInfo.eventId == "newStartReward")
            {
                // Clears the notification for the claimed reward. Another is scheduled only if
                // rewards remain, so with 7 rewards, claiming index 6 schedules none.
                Singleton<LocalNotificationManager>.instance.UnsetLocalNotificationForNewStartEvent(r.rewardIdx);
                int rewardCount = Def.eventDefinition.loginEventRewards[eventInfo.eventId].eventRewards.Count;
                if (r.rewardIdx < rewardCount - 1)
                {
                    Singleton<LocalNotificationManager>.instance.SetLocalNotificationForNewStartEvent();
                }
            }
        }, null);
    }

    protected override IEnumerator InitLazyLoad(bool appearing)
    {
        _avatarContext.RemoveAvatarAll();
        // Avatars are added in npcs order, so avatar index i matches npcs[i] in OnLazyLoadDone.
        for (int i = 0; i < Def.eventDefinition.loginEventRewards[eventInfo.eventId].npcs.Count; ++i)
        {
            string npcId = Def.eventDefinition.loginEventRewards[eventInfo.eventId].npcs[i].npc;
            var ta = ABManager.LoadAsset(npcId + ".txt", typeof(TextAsset)) as TextAsset;
            var npc = JsonMapper.Deserialize<NPCCostumeInfo>(ta.text);
            yield return _avatarContext.AddAvatar(AvatarDataHolder.Make(npc));
        }
    }

    protected override IEnumerator OnLazyLoadDone()
    {
        AvatarLighting al = _bg.GetComponent<AvatarLighting>();
        al.hasShadow = false;
        
        for (int i = 0; i < Def.eventDefinition.loginEventRewards[eventInfo.eventId].npcs.Count; ++i)
        {
            LayeredAvatar avt = _avatarContext.GetAvatar(i);
            // Root motion is turned off so only the position copied from the prefab marker
            // applies.
            avt.Animator.applyRootMotion = false;
            avt.IKLookAt = true;
            avt.IKLookAtChangeLock = true;
        
            Dictionary<string, EmotionAnimationClipInfo> animInfoMap = null;
            AnimationClipHolder idle = null;
            NpcAniPrototype npcAni;
            // With no animation named, the animation comes from the costume set of the first
            // reward's costume. Otherwise the named one is used; both are looked up in
            // npcDefinition_w.
            if( Def.eventDefinition.loginEventRewards[eventInfo.eventId].npcs[i].ani == string.Empty )
            {
                List<CReward> items = Def.eventDefinition.loginEventRewards[eventInfo.eventId].eventRewards;
                CostumeSetPrototype info = Def.costumeDefinition.setList[ Def.costumeDefinition.costumes[ items[0].GetCostumeId() ].setId ];
                npcAni = Def.npcDefinition_w.npcAnis[ info.showAni ];
                npcAni.GetAnimSequence(out idle, ref animInfoMap, "action", false);
            }
            else
            {
                npcAni = Def.npcDefinition_w.npcAnis[ Def.eventDefinition.loginEventRewards[eventInfo.eventId].npcs[i].ani ];
                npcAni.GetAnimSequence(out idle, ref animInfoMap, "action", false);
            }
            EmotionAnimationController eac = avt.EmotionAnimationController;
            eac.Init(idle.animationClips[0], animInfoMap);
            
            // Waits one frame after Init before the sequence is played.
            yield return 0;
            
            // A random-type sequence gets the single name "action0". Other types get one name per
            // animation entry, so three entries give "action0" to "action2".
            int aniCnt = (npcAni.type == NpcAniSeqType.rnd) ? 1 : npcAni.ani.Count;
            List<string> aniNames = new List<string>();
            for (int num = 0; num < aniCnt; ++num)
            {
                aniNames.Add(string.Format("action{0}", num));
            }
            avt.EmotionAnimationController.PlaySeq(aniNames, npcAni.type, 0.5f);
            
            if (popup != null)
            {
                // Copies the local pose of a marker named "avatar" plus the NPC index, when the
                // prefab has one.
                Transform trAvatar = popup.transform.Find("avatar" + i.ToString());
                if (trAvatar != null)
                {
                    avt.transform.localPosition = trAvatar.localPosition;
                    avt.transform.localRotation = trAvatar.localRotation;
                    avt.transform.localScale    = trAvatar.localScale;
                }
            }
        }
    }

    public override void InitBackground()
    {
        // The background name is the promotion image name with "BG" appended, and must be set
        // before base.InitBackground runs.
        _bgName = eventDef.promotionImg + "BG";
        base.InitBackground();
    }
}
