/*
 * Shows one notification card at a time on the main menu, taking entries from the NotiQueue
 * singleton. CheckAndShowNotis empties the queue, refills it from account, event and tutorial
 * state with a click action for each entry, then calls ShowNotis. ShowNotis compares the queue
 * head with the card on screen: a matching key keeps the card and snaps it to idle, a different
 * key cross-fades to the new entry, and an empty queue hides the group. showingNoti is the state
 * every path reads. OnClickNoti runs the card's action, removes it from the queue and hides the
 * card.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Expects a MainMenuPanel on itself or a parent, because several click actions call that panel
/// directly.
/// </summary>
public class NotiManager : MonoBehaviour
{
	/// <summary>
	/// The card is shown or hidden only through this group's alpha and active flag: HideNotis turns
	/// both off and each show path turns both on.
	/// </summary>
	[SerializeField] private CanvasGroup _group;
	[SerializeField] private Animator _managerAnimator;
	[SerializeField] private Text _title;
    [SerializeField] private Text _desc;

    [NonSerialized] public MainMenuPanel mainMenuPanel;

    /// <summary>
    /// The entry on screen, or null when hidden. ShowNotis treats non-null as a card already up and
    /// picks the cross-fade. OnClickNoti reads its action and key from here.
    /// </summary>
    NotiQueue.DataPrototype showingNoti;
    Coroutine executingCoroutine;

    /// <summary>
    /// Reused scratch list for CheckAndRegisterGUIDE2Notis. It is cleared at the start of each call
    /// so only the current candidates feed the random pick.
    /// </summary>
    List<KeyValuePair<NotiType, Action>> typesforGUIDE2 = new List<KeyValuePair<NotiType, Action>>();


	private void Awake ()
	{
        // Registering in Awake puts this component on the queue before Start or any later call
        // runs on it.
        NotiQueue.Instance.NotiManager = this;

        // Searches this object and its parents. If no MainMenuPanel is found the field stays null,
        // and the click actions that use it would then fail.
        mainMenuPanel = GetComponentInParent<MainMenuPanel>();
    }

    /// <summary>
    /// Refreshes only when the caller asks and the removed key is the card on screen; any other
    /// removal leaves the card as it is. ShowNotis then cross-fades to the new head or hides the
    /// group if the queue is empty.
    /// </summary>
    public void RemoveShowingCard(string key, bool showOtherNoti)
    {
        if (showOtherNoti && showingNoti != null && showingNoti.key == key)
        {
            ShowNotis();
        }
    }

    public void HideNotis()
    {
        _group.alpha = 0;
        _group.gameObject.SetActive(false);

        // Clearing this makes the next ShowNotis take the full fade-in from zero alpha instead of
        // the cross-fade.
        showingNoti = null;
        executingCoroutine = null;
    }

    public void ShowNotis()
    {
        NotiQueue.DataPrototype nextNoti = NotiQueue.Instance.GetNotiOne();

        // This empty check comes before the isActiveAndEnabled guard, so an empty queue hides the
        // card even while the component is inactive.
        if (nextNoti == null)
        {
            HideNotis();
            return;
        }

        // Returning here starts no coroutine, which an inactive component could not run, and
        // leaves showingNoti unchanged.
        if (!this.isActiveAndEnabled) return;  // to prevent backgroud OverlayCanvas ShowCard on Level up

        // Example: card A up and head A calls SetCompleted; card A up and head B cross-fades to B;
        // nothing up and head A fades A in from zero.
        bool isExecuting = (showingNoti != null);

        if (isExecuting && showingNoti.key == nextNoti.key)  // current card alive now
        {
            SetCompleted();
        }
        else  // current card was just removed
        {
            showingNoti = nextNoti;

            if (!isExecuting) 
            {
                _group.alpha = 0;
                _group.gameObject.SetActive(true);
                executingCoroutine = StartCoroutine(AnimForFull(nextNoti));
            }
            else
            {
                _group.alpha = 1;
                _group.gameObject.SetActive(true);
                executingCoroutine = StartCoroutine(AnimForPartial(nextNoti));
            }
        }
    }

	/// <summary>
	/// Forces full alpha and the animator's Idle state; the card's text is left untouched.
	/// </summary>
	private void SetCompleted()
	{
        executingCoroutine = null;
        _group.alpha = 1f;
		_managerAnimator.Play("Idle");
	}

    /// <summary>
    /// The text is set before fading so the card appears with its content in place. RollUp gets
    /// duration 0.7, start 0, end 1, and a callback that writes each value into alpha.
    /// </summary>
    private IEnumerator AnimForFull(NotiQueue.DataPrototype noti)
    {
        float duration = 0.7f;

        _title.text = noti.title;
        _desc.text = noti.desc;
        yield return Util.RollUp(this, duration, 0, 1, 
                                (v) => {
                                    _group.alpha = v;
                                }
                               );
    }

    /// <summary>
    /// Two RollUp steps of 0.4 each, 1 to 0 and then 0 to 1, with the text swapped only between
    /// them. The old text fades out and the new one fades in, 0.8 in total against 0.7 for the full
    /// fade.
    /// </summary>
    private IEnumerator AnimForPartial(NotiQueue.DataPrototype noti)
    {
        float duration = 0.4f;

        yield return Util.RollUp(this, duration, 1, 0, 
                                 (v) => {
                                     _group.alpha = v;    
                                 }
                                );

        _title.text = noti.title;
        _desc.text = noti.desc;
        yield return Util.RollUp(this, duration, 0, 1, 
                                 (v) => {
                                     _group.alpha = v;    
                                 }
                                );
    }


    public void CheckAndShowNotis()
    {
        // Clearing first means the queue holds only conditions true at this moment, so stale
        // entries from an earlier check do not survive. Registering before ShowNotis makes the
        // head come from the fresh list.
        NotiQueue.Instance.RemoveAllNotis();
        CheckAndRegisterNotis();
        ShowNotis();
    }

    /// <summary>
    /// Entries are added in the order of these blocks. Each block calls an add method at most once,
    /// guarded by its own condition.
    /// </summary>
    private void CheckAndRegisterNotis()
    {
        // 월 정액권
        if (GameData.Account.IsMonthlyVipJoined() && GameData.Account.IsMonthlyVipReceivable())
        {
            NotiQueue.Instance.AddNoti(NotiType.MonthlyVipReward, 
                                       (List<string> param) =>
                                       {
                                           UI.Appear<AssetPurchaseDialog>(
                                               (p) => {
                                                   p.Init(RewardType.gem);
                                               },
                                               null, 
                                               null,
                                               true
                                           );
                                       }
                                      );
        }

        // 출석 이벤트
        string receivableEventId = GameData.EventInfo.GetOneEventReceivable();
        // Only one receivable event id is fetched, so at most one login-event entry is added per
        // check.
        if (!receivableEventId.IsNullOrEmpty())
        {
            NotiQueue.Instance.AddLoginEventNoti(receivableEventId);
        }

        if (GameData.EventInfo.IsAttendEventReceivable())
        {
            NotiQueue.Instance.AddNoti(NotiType.AttendEvent, 
                                       (List<string> param) =>
                                       {
                                           this.mainMenuPanel.OnClickAttendEvent();
                                       }
                                      );
        }

        // shopping tutorial
        if ((!GameData.Account.CheckTutorialDone("ShoppingTutorialNoti"))
            && (!GameData.Account.CheckTutorialDone("Shop"))
            )
        {
            // Added only while neither the notice tutorial key nor the Shop tutorial key is marked
            // done.
            NotiQueue.Instance.AddNoti(NotiType.Shopping, 
                                       (List<string> param) =>
                                       {
                                           this.mainMenuPanel.OnClickShoping();
                                       }
                                      );
        }

        // 의상 보상 수령 가능
        foreach (var kvp in Def.collectionDefinition.setList)
        {
            string collectionSetId = kvp.Key;
            CollectionSetPrototype proto = kvp.Value;

            // The break stops at the first set with a receivable reward, in the dictionary's
            // enumeration order, so at most one collection entry is added.
            if (GameData.Character.IsCostumeSetRewardReceivable(collectionSetId))
            {
                NotiQueue.Instance.AddCollectionRewardRemainNoti(proto.groupId, collectionSetId);
                break;
            }
        }

        // vip 일일 보상 수령
        int currentVip = GameData.VipLevel;
        if (Def.membershipDefinition.isExistVipDailyReward(currentVip))
        {
            // Needs a daily reward defined for this VIP level, and then either today's daily
            // reward is gettable or the achieve reward for this level has not been taken.
            if ((GameData.Account.IsVipDailyRewardGettable()) || (!GameData.Account.IsVipAchieveRewardAlreadyGet(currentVip)))
            {
                NotiQueue.Instance.AddNoti(NotiType.VipCanReceive, 
                                           (param) =>
                                           {
                                               UI.Appear<MyStatusDialog>((p) => { p.OnClickVipInfo(); }, null, null, true);
                                           }
                                          );
            }
        }

        // 미션 보상 수령
        if (GameData.MissionInfo.CanGetMissionReward())
        {
            NotiQueue.Instance.AddNoti(NotiType.Mission, 
                                       (param) =>
                                       {
                                           UI.Appear<MissionPanel>((p) => { p.Init(); }, null, null, true);
                                       }
                                      );
        }

        // 콘테스트 미참여
        if (!GameData.Account.CheckTutorialDone("Contest"))
        {
            NotiQueue.Instance.AddNoti(NotiType.ContestTutorial, 
                                       (param) =>
                                       {
                                           UI.Appear<ContestMainPanel>(null, null, null, true);
                                       }
                                      );
        }

        // 포토리얼 미참여
        if (!GameData.Account.CheckTutorialDone("PictorialEval"))
        {
            NotiQueue.Instance.AddNoti(NotiType.PictorialTutorial, 
                                       (param) =>
                                       {
                                           UI.Appear<PictorialMainPanel>(null, null, null, true);
                                       }
                                      );
        }

        if (GameData.Account.rouletteInfo.IsFriendRouletteGettable())
        {
            NotiQueue.Instance.AddNoti(NotiType.RoulettepackGet, 
                                       (List<string> param) =>
                                       {
                                           mainMenuPanel.OnClickRoulette();
                                       }
                                      );
        }

        // 메신저
        if (!GameData.Account.CheckTutorialDone("MessengerTutorialNoti") && !GameData.Account.CheckTutorialDone("Messenger"))
        {
            NotiQueue.Instance.AddNoti(NotiType.Messenger, 
                                       (List<string> param) =>
                                       {
                                           UI.Appear<MessengerPanel>(null, null, null, true);
                                       }
                                      );
        }

        // 싱글 npc 요청
        int availableNpcCnt = HelperAlarmUpdaters.GetSingleModeNpcRequestCnt();
        if (availableNpcCnt > 0)
        {
            NotiQueue.Instance.AddNoti(NotiType.NpcRequest, 
                                       (List<string> param) =>
                                       {
                                           UI.Appear<SingleModePanel>(null, null, null, true); 
                                       }
                                      );
        }

        // 코믹 오디션 관련
        if (GameData.IsPictorialAppraisedRewardReceivable())
        {
            NotiQueue.Instance.AddNoti(NotiType.PictorialHistoryRewardRemain, 
                                       (List<string> param) =>
                                       {
                                           mainMenuPanel.OnClickCF();
                                       }
                                      );
        }

        if (GameData.CanMakeMaleCharacter())
        {
            NotiQueue.Instance.AddNoti(NotiType.MaleCreate, 
                                       (List<string> param) =>
                                       {
                                       }
                                      );
        }

        EnqueteState enqueteState = Def.enqueteDefinition.GetEnqueteState();
        // The enquete state is one value, so at most one enquete entry is added; both open the
        // same panel.
        if (enqueteState == EnqueteState.CanJoin)
        {
            NotiQueue.Instance.AddNoti(NotiType.EnqueteCanJoin, 
                                       (List<string> param) =>
                                       {
                                           UI.Appear<EnqueteMainPanel>(null, null, null, true);
                                       }
                                      );
        }
        else if (enqueteState == EnqueteState.CanReceive)
        {
            NotiQueue.Instance.AddNoti(NotiType.EnqueteCanReceive, 
                                       (List<string> param) =>
                                       {
                                           UI.Appear<EnqueteMainPanel>(null, null, null, true);
                                       }
                                      );
        }

        // The join entry is considered only when there is no audition reward to receive.
        if (GameData.Account.auditionInfo.CanReceiveAuditionRewards())
        {
            NotiQueue.Instance.AddNoti(NotiType.AuditionCanReceive, 
                                       (List<string> param) =>
                                       {
                                           UI.Appear<AuditionMainPanel>(null, null, null, true);
                                       }
                                      );
        }
        else
        {
            Dictionary<string, int> auditionPlayCntMap = GameData.AuditionPlayCntMap;
            bool canAuditionPlay = true;
            // canAuditionPlay stays true only if every count is zero or less, and an empty map
            // also counts as playable. Example: {a:0, b:2} stops at b and adds nothing.
            foreach (var kvp in auditionPlayCntMap)
            {
                if (kvp.Value > 0)
                {
                    canAuditionPlay = false;
                    break;
                }
            }

            if (canAuditionPlay)
            {
                NotiQueue.Instance.AddNoti(NotiType.AuditionCanJoin, 
                                           (List<string> param) =>
                                           {
                                               UI.Appear<AuditionMainPanel>(null, null, null, true);
                                           }
                                          );
            }
        }

        // Runs only once both tutorials are done, which are the same checks that keep the contest
        // and pictorial tutorial entries above out of the queue.
        if (GameData.Account.CheckTutorialDone("Contest")
            && GameData.Account.CheckTutorialDone("PictorialEval"))
        {
            int currentChapter = GameData.Character.GetCurrentSingleModeChapterIdx();
            int currentNpc, currentStageNum;
            GameData.Character.GetCurrentSingleModeNpcIdxAndStageNum(out currentNpc, out currentStageNum);
            int myCurrentStagePK = CSingleModeDefinition.GetStagePK(currentChapter, currentNpc, currentStageNum);
            int ableSinglePK = 10300;
            // Stage keys from GetStagePK below 10300 add the single-mode tutorial entry, unless a
            // Single entry is already queued.
            if (myCurrentStagePK < ableSinglePK && !NotiQueue.Instance.HasNotiType(NotiType.Single))
            {
                NotiQueue.Instance.AddSingleTutorialNoti();
            }
        }

        CheckAndRegisterGUIDE2Notis();
    }

    /// <summary>
    /// Gathers the appraisal and contest candidates whose conditions hold, then adds one chosen by
    /// GetRandom; with neither, nothing is added.
    /// </summary>
    private void CheckAndRegisterGUIDE2Notis()
    {
        typesforGUIDE2.Clear();

        if (GameData.Account.IsNotPictorialAppraiseToday())
        {
            typesforGUIDE2.Add(new KeyValuePair<NotiType, Action>(
                               NotiType.PictorialAppraisal,
                               () =>
                               {
                                    UI.Appear<PictorialMainPanel>(null, null, null, true);
                               }));
        }

        if (GameData.Account.contestInfo.IsNotParticipateCurrentContest())
        {
            typesforGUIDE2.Add(new KeyValuePair<NotiType, Action>(
                               NotiType.Contest,
                               () =>
                               {
                                    UI.Appear<ContestMainPanel>(null, null, null, true);
                               }));
        }

        if (!typesforGUIDE2.IsNullOrEmpty())
        {
            // KeyValuePair is a struct, so the lambda captures its own copy of selected, and
            // clearing the list on a later call does not change what a queued entry opens.
            KeyValuePair<NotiType, Action> selected = typesforGUIDE2.GetRandom();
            NotiQueue.Instance.AddNoti(selected.Key,
                                       (List<string> param) =>
                                       {
                                            selected.Value.CallIfNotNull();
                                       }
                                      );
        }
    }


    /// <summary>
    /// The entry is removed and the card hidden instead of moving on; the next entry appears only
    /// on a later ShowNotis call.
    /// </summary>
    public void OnClickNoti()
    {
        if (showingNoti == null) return;

        // Holding the entry in a local keeps its key for RemoveNoti even if the action changes
        // showingNoti.
        var data = showingNoti;
        // The action runs before removal, so it still sees this entry in the queue.
        data.onClick.CallIfNotNull(data.param);

        NotiQueue.Instance.RemoveNoti(data.key, false);

        HideNotis();
    }

    #region For Debugging
    /// <summary>
    /// Inspector context-menu entry; it empties the queue but leaves any card on screen until the
    /// next ShowNotis.
    /// </summary>
    [ContextMenu("ClearQueue")]
    public void ClearQueue()
    {
        NotiQueue.Instance.RemoveAllNotis();
    }

    /// <summary>
    /// Queues four entries with no-op click actions to test display and cross-fades; use ShowNoti
    /// afterwards to put one on screen.
    /// </summary>
    [ContextMenu("Add 5")]
    public void Add5Notis()
    {
        NotiQueue.Instance.AddNoti(NotiType.AttendEvent, (s) => {});
        NotiQueue.Instance.AddNoti(NotiType.NewStartEvent, (s) => {});
        NotiQueue.Instance.AddNoti(NotiType.Messenger, (s) => {});
        NotiQueue.Instance.AddNoti(NotiType.MonthlyVipReward, (s) => {});
    }

    [ContextMenu("ShowNoti")]
    public void ShowN()
    {
        // Context-menu entry that runs the normal display path against the current queue.
        ShowNotis();
    }
    #endregion
}
