/*
 * Holds the event definition tables and answers which events are running at the synced UTC time.
 * OnCreate stores the attendance keys in reverse order for GetAppliedAttendEventId. OnLateCreate
 * fills each box set's costume dictionary from Def.costumeDefinition, so that table has to be
 * filled before it runs. The quiz, fever-time, banner and validity lookups all test startDate <
 * now < endDate, with both bounds exclusive. GetAutoPopupEventId stores the last popup time for
 * each event in PlayerPrefs and picks at most one event per call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CEventDefinition : IDef2
{
    public enum ContentType
    {
        pictorial, // 캡쳐되는 꼬까옷 감자는 기념 판넬/ 혹은 이벤트용 프로필카드
        contest // 감자참 출전이 가능한 미니게임
    }

    public Map<EventInfoPrototype> events;
    public Map<LoginEventRewardPrototype> loginEventRewards;
    public Map<ResearchRewardPrototype> researchRewards;
    public Map<AttendRewardPrototype> attendReward;
    public Map<GemFevertimePrototype> gemFevertime;
    public Map<FeverTimePrototype> feverTime;
    public Map<QuizRewardPrototype> quizRewards;
    public Map<SpecialBoxStockPrototype> qStockList;
    public Map<EventBoxSetPrototype> qSetList;
    public Map<DropEventPrototype> drop;
    public Map<CoupleEventPrototype> couple;
    public Map<HotDealEventPrototype> hotdeal;

    #region attend

    /// <summary>
    /// Holds attendReward's keys in reverse enumeration order. It is empty until OnCreate runs, so
    /// GetAppliedAttendEventId returns null before then.
    /// </summary>
    private List<string> attendKeyReverseOrder = new List<string>();

    public class AttendRewardPrototype
    {
        public class AttendRewardTableElem : CReward
        {
            public List<float> bonus;
            public int haveNewItem;
            public float haveNewItemBonusRate;
            public string vipBonus;
            public float vipBonusRate;
        }

        public DateTime startDate;
        public List<AttendRewardTableElem> table;
    }
    
    /// <summary>
    /// Walks the keys from last to first and returns the first whose startDate is before now: if
    /// only A of keys A and B has started, B is checked and skipped, so A is returned. Returns null
    /// if none has started.
    /// </summary>
    public string GetAppliedAttendEventId()
    {
        string retval = null;

        DateTime now = Util.SyncUtcNow;
        foreach (string id in attendKeyReverseOrder )
        {
            if (attendReward[id].startDate < now)
            {
                retval = id;
                break;
            }
        }

        return retval;
    }

    #endregion

    #region others
    public CEventDefinition()
    {

    }

    void IDef.OnCreate()
    {

        // attendKeyReverseOrder 만들기
        attendKeyReverseOrder.Clear();
        // The list is cleared first, so rerunning OnCreate rebuilds the list instead of appending
        // duplicates.
        foreach( KeyValuePair<string, AttendRewardPrototype> kv in attendReward )
        {
            attendKeyReverseOrder.Add(kv.Key);
        }
        attendKeyReverseOrder.Reverse();
    }
  
    public void OnLateCreate()
    {
        // Adds each stock entry, keyed by costume id, to the box set named by its setId; entries
        // with an unknown set or costume are skipped. Running this twice would throw, because
        // Dictionary.Add rejects a costume already present.
        foreach (KeyValuePair<string, SpecialBoxStockPrototype> kv in qStockList)
        {
            if (qSetList.ContainsKey(kv.Value.setId) && Def.costumeDefinition.costumes.ContainsKey(kv.Key))
            {
                qSetList[kv.Value.setId].costumes.Add(kv.Key, Def.costumeDefinition.costumes[kv.Key]);
            }
        }
    }

    /// <summary>
    /// Returns the first event of the given type whose period includes now, in events enumeration
    /// order, so only one of several overlapping events of that type comes back; returns null if
    /// none matches.
    /// </summary>
    public string GetAppliedQuizEventId(QuizEventType type)
    {
        DateTime now = Util.SyncUtcNow;

        foreach (KeyValuePair<string, EventInfoPrototype> kv in events)
        {
            if (kv.Value.type == type)
            {
                if (kv.Value.startDate < now && now < kv.Value.endDate)
                {
                    return kv.Key;
                }
            }
        }

        return null;
    }

    public FeverTimePrototype GetAppliedRewardFeverTimeEvent()
    {
        string eventId = GetAppliedQuizEventId(QuizEventType.gemFevertime);
        if (eventId.IsNullOrEmpty())
            return null;

        // The gemFevertime event id is also the key into gemFevertime, and the day count since
        // startDate picks the entry in feverTimes, so feverTimes needs an entry for each day the
        // event runs.
        int dayIndex = Util.GetDayDiffBasedOnZeroKST(events[eventId].startDate, Util.SyncUtcNow, 0);
        string feverTimeId = Def.eventDefinition.gemFevertime[eventId].feverTimes[dayIndex];
        return feverTime[feverTimeId];
    }

    public class LoginEventRewardPrototype
    {
        public List<CReward> eventRewards;
        public List<LoginEventNpcPrototype> npcs;
    }

    public class LoginEventNpcPrototype
    {
        public string npc;
        public string ani;
    }

    public class ResearchRewardPrototype
    {
        public List<CReward> rewards;
    }

    public string GetEventMembershipDatetimeFormatStr(string stageId)
    {
        EventInfoPrototype ev = events[stageId];
        // Both ends are converted with GetServerLocalDateTime and shown as month/day; the end
        // shows the day before endDate, so the last shown day is the final full day.
        DateTime dtStart = ev.startDate.GetServerLocalDateTime();
        DateTime dtEnd = ev.endDate.GetServerLocalDateTime().AddDays(-1);

        string startMD = string.Format("{0}/{1}", dtStart.Month, dtStart.Day);
        string endMD = string.Format("{0}/{1}", dtEnd.Month, dtEnd.Day);

        return string.Format("({0} ~ {1})", startMD, endMD);
    }

    public class EventInfoPrototype
    {
        public string eventDescId;
        public QuizEventType type;
        public DateTime startDate; // 접속하면 다른 사람에게 보여주기 시작하는 시작 시간
        public DateTime endDate; // 접속하면 다른 사람에게 보여주기 끝나는 시간
        public DateTime displayDate; // 로비에서 배너들 정열할때 쓰는 일자
        public string bannerImg;
        public string homeButton;
        public string notiIconPrefab;
        public string scene;
        public string promotionImg;
        public string url;
        public bool autoPopup;
        public bool noti;
        public bool closeEvent;
        public bool addUid;
    }

    /// <summary>
    /// Shared base of the quiz, drop and couple event prototypes.
    /// </summary>
    public class EventTicketPrototype
    {
        public int dayGetTicket;
        public PricePrototype resetTicketPrice;
    }

    public class QuizRewardPrototype : EventTicketPrototype
    {
        public int successGetPt;
        public int failGetPt;
        public List<RewardListPrototype> rewardSetList;
        public ContentType qType;
        public string ptIcon;
        public string backImg;
    }

    public class RewardListPrototype
    {
        public int cost;
        public string setId;
    }

    public class EventBoxSetPrototype
    {
        /// <summary>
        /// Created empty so OnLateCreate can add costumes to it directly.
        /// </summary>
        public Dictionary<string, CostumePrototype> costumes = new Dictionary<string, CostumePrototype>();
        public string anim;
        public List<float> pos_w;
        public List<float> pos_m;
        public List<float> rot_w;
        public List<float> rot_m;
    }

    public class GemFevertimePrototype
    {
        public class GemCostumeRewardsPrototype
        {
            public int gemCnt;
            public CReward reward;
        }

        public string promotionImg;
        public string setId;
        public List<GemCostumeRewardsPrototype> gemConsumeRewards;
        public List<string> feverTimes;
    }

    public class FeverTimePrototype
    {
        public enum FeverType
        {
            material,
            ctMoney,
            ptMoney,
            adMoney,
            monthlyReward,
            vipReward,
            roulette
        }

        public FeverType type;

        public List<object> param;

        /*
        material: [BonusRate]
        ctMoney: [BonusRate]
        ptMoney: [BonusRate]
        adMoney: [BonusRate]
        monthlyReward: [BonusRate]
        vipReward: [BonusRate]
        roulette: [itemId, itemCnt, BonusRate]
        */
        public int GetBonusCoeff()
        {
            // Unboxes param[0] straight to int, so the stored object must be a boxed int; any
            // other numeric type throws InvalidCastException.
            return (int)param[0];
        }
    }

    public class DropEventPrototype : EventTicketPrototype
    {
        public class DropInfoPrototype
        {
            public string id;
            public int[] cnt;
            public String[] dropInfo;
            public string icon;
        }

        /// <summary>
        /// rewardSet
        /// </summary>
        public class RewardSetPrototype
        {
            public string setId;
            public string currency;
            public int price;
        }

        public List<DropInfoPrototype> drops;
        public List<RewardSetPrototype> rewardSetList;
        public string backImg;


        /// <summary>
        /// Returns the icon of the first drop whose id matches, or null if none does.
        /// </summary>
        public string GetIconNameByTokenId(string tokenId)
        {
            for(int i = 0; i < drops.Count; ++i)
            {
                if(drops[i].id == tokenId)
                {
                    return drops[i].icon;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects a drop's id if any of its dropInfo entries starts with "stage" or "code"; the
        /// break keeps a drop with several matching entries from being added more than once.
        /// </summary>
        public List<string> GetStageDropTokenIds()
        {
            var retval = new List<string>();
            for(int i = 0; i < this.drops.Count; ++i)
            {
                for (int j = 0; j < drops[i].dropInfo.Length; ++j)
                {
                    if (drops[i].dropInfo[j].StartsWith("stage") || drops[i].dropInfo[j].StartsWith("code"))
                    {
                        retval.Add(drops[i].id);
                        break;
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Same scan as GetStageDropTokenIds, but it matches the "comb" prefix and returns the drop
        /// prototypes themselves.
        /// </summary>
        public List<DropInfoPrototype> GetCombTokendropInfos()
        {
            var retval = new List<DropInfoPrototype>();
            for(int i = 0; i < drops.Count; ++i)
            {
                for(int j = 0; j < drops[i].dropInfo.Length; ++j)
                {
                    if(drops[i].dropInfo[j].StartsWith("comb"))
                    {
                        retval.Add(drops[i]);
                        break;
                    }
                }
            }
            return retval;
        }
    }

    public class EventRewardPrototype
    {
        public string costumeId;
        public int cost;
    }

    public class CoupleEventPrototype : EventTicketPrototype
    {
        public class NpcPrototype
        {
            public string id;
            public string costumeFile;
            public Gender gender;
            public string anim_main;
            public string anim_play;

            public string tc_w;
            public string tc_m;
        }

        public List<NpcPrototype> npcs;
        public string ptIcon;
        public string backImg;
        public int unitScore;
        public int baseGetToken;
        public int getTokenPerUnit;
        public Dictionary<int, List<string>> photoTimeNote;
        public List<string> photoTimeAni_w;
        public List<string> photoTimeAni_m;
        public List<EventRewardPrototype> rewards;
    }

    public class HotDealEventPrototype
    {
        public string seltariaPid;
        public List<CReward> rewards;
    }
    #endregion

    // 정렬이랄것이 없어진 이벤트 배너. 진행중인 모든 이벤트를 리턴한다.
    private List<string> _progressingEvent = new List<string>();
    /// <summary>
    /// Returns every event whose period includes now, in events enumeration order.
    /// </summary>
    public List<string> GetAppliedEvents()
    {
        _progressingEvent.Clear();

        DateTime now = Util.SyncUtcNow;

        foreach (KeyValuePair<string, EventInfoPrototype> kv in events)
        {
            if (kv.Value.startDate < now && now < kv.Value.endDate)
                _progressingEvent.Add(kv.Key);
        }

        return _progressingEvent;
    }

    /// <summary>
    /// Unknown ids return false instead of throwing.
    /// </summary>
    public bool IsValidPeriod(string eventId)
    {
        if (!events.ContainsKey(eventId))
            return false;

        EventInfoPrototype ev = events[eventId];
        var now = Util.SyncUtcNow;
        return (ev.startDate < now && now < ev.endDate);
    }

    // 감자는 하루에 이벤트 하나만 팝업되어야 한다. 팝업되지 않은 이벤트를 우선으로, 그리고 오래전에 열었던것을 우선으로 팝업한다.
    // 리워드됐는지 받아가야할 건지는 이곳이 아니라 GameData.EventInfo.IsEventRewardReceivable 에서 체크한다
    public string GetAutoPopupEventId()
    {
        List<string> autoPopCandidate = new List<string>();
        
        foreach (KeyValuePair<string, EventInfoPrototype> kv in events)
        {
            if (kv.Value.autoPopup && IsValidPeriod(kv.Key) && GameData.EventInfo.IsEventRewardReceivable(kv.Key))
            {
                autoPopCandidate.Add(kv.Key);
            }
        }

        // Returns null before PlayerPrefs is read if no event qualifies.
        if (autoPopCandidate.IsNullOrEmpty())
            return null;

        const string saveKey = "autoPopupSaveKey";

        string stringedDic = PlayerPrefs.GetString(saveKey);
        // If nothing is saved yet, the popup history starts empty.
        Dictionary<string, DateTime> popDic = stringedDic.IsNullOrEmpty() ? new Dictionary<string, DateTime>() : JsonMapper.Deserialize<Dictionary<string, DateTime>>(stringedDic);

        string retval = null;
        // Starting at MinValue lets the first candidate last shown on an earlier day take the
        // lead.
        TimeSpan longest = TimeSpan.MinValue;

        DateTime now = Util.SyncUtcNow;

        foreach (string eventId in autoPopCandidate)
        {
            if (!popDic.ContainsKey(eventId))
            {
                // 팝업된 적 없는 이벤트 우선.
                retval = eventId;
                // The break ends the search at once, so a never-shown candidate wins over any
                // candidate already chosen as longest.
                break;
            }
            else
            {
                // 오늘 팝업한 이벤트는 건너뛴다.
                if (Util.GetDayDiffBasedOnZeroKST(popDic[eventId], now) > 0)
                {
                    // Among candidates last shown on an earlier day, the one shown longest ago
                    // wins: shown 3 days ago beats shown 1 day ago.
                    TimeSpan diff = now - popDic[eventId];
                    if (diff > longest)
                    {
                        longest = diff;
                        retval = eventId;
                    }
                }
            }
        }


        // Only the chosen event is saved, stamped with now. If every candidate was shown today,
        // the method returns null and PlayerPrefs is left unchanged.
        if (retval != null)
        {
            popDic[retval] = now;
            PlayerPrefs.SetString(saveKey, JsonMapper.Serialize(popDic));
        }

        return retval;
    }
}
