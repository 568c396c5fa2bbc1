/*
 * Keeps the client's copy of per-event progress sent by the server, in one typed map per event
 * kind plus a combined allEvents map keyed by eventId. UpdateEventInfo sends each incoming
 * SEventInfo, by its type, to a create-or-update helper. That helper either builds a new typed
 * info or refreshes the existing object in place, then points allEvents at it. Attendance entries
 * are reduced to a single one kept in its own field. The Get… accessors create empty entries on
 * demand and register them in allEvents, so later reward checks and counts include them. Reward
 * checks go through IsEventRewardReceivable, which consults Def.eventDefinition first and then the
 * per-type IsRewardReceivable and IsCompleted overrides.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CEventInfo
{
    /// <summary>
    /// Attendance is stored only here, never in allEvents, so GetOneEventReceivable and
    /// GetReceivableRewardCnt do not see it; IsAttendEventReceivable checks it separately.
    /// </summary>
    public EventAttendInfo attend;
    public Map<EventLoginTypeInfo> loginEvents = new Map<EventLoginTypeInfo>();
    public Map<EventResearchTypeInfo> researchEvents = new Map<EventResearchTypeInfo>();
    public Map<EventOpenWebTypeInfo> openWebEvents = new Map<EventOpenWebTypeInfo>();
    public Map<EventQuizTypeInfo> quizEvents = new Map<EventQuizTypeInfo>();
    public Map<EventDropTypeInfo> dropEvents = new Map<EventDropTypeInfo>();
    public Map<EventCoupleTypeInfo> coupleEvents = new Map<EventCoupleTypeInfo>();
    /// <summary>
    /// Holds the same instances as the typed maps, because every helper and accessor stores the
    /// typed map's object here. An UpdateInfo through either map is therefore seen through both.
    /// Keys are eventId alone, so two kinds sharing an eventId would overwrite each other here.
    /// </summary>
    public Map<CEventInfoBase> allEvents = new Map<CEventInfoBase>();

    public abstract class CEventInfoBase
    {
        public int cnt;
        public string id;
        public string eventId;
        public QuizEventType type;
        public DateTime startDtm;
        public DateTime lastRecvDtm;

        public CEventInfoBase()
        {
            // for LitJson
        }

        /// <summary>
        /// UpdateInfo is an override called from the base constructor, so it runs before any
        /// subclass constructor body; subclass field initializers such as tokenMap have already run
        /// and may be overwritten by it.
        /// </summary>
        public CEventInfoBase(SEventInfo sinfo)
        {
            id = sinfo.id;
            type = sinfo.type;
            eventId = sinfo.eventId;
            // With an empty or null id, startDtm keeps the default DateTime value.
            if (!string.IsNullOrEmpty(id))
                startDtm = Util.GetDateFromObjectId(id);
            UpdateInfo(sinfo);
        }

        public abstract void UpdateInfo(SEventInfo sinfo);

        /// <summary>
        /// Non-attend events are first gated on the definition's valid period; attendance skips
        /// that check. A completed event is never receivable. With no recorded receipt it is
        /// receivable. Otherwise it is receivable only when Util.GetDayDiffBasedOnZeroKST reports
        /// at least one day between the last receipt and the synced current time, counted against
        /// the daily init hour. For example, a diff of 1 gives true and a diff of 0 gives false.
        /// </summary>
        public virtual bool IsRewardReceivable()
        {
            if (type != QuizEventType.attend && !Def.eventDefinition.IsValidPeriod(eventId))
                return false;
            if (IsCompleted())
                return false;
            if (lastRecvDtm.IsNull())
                return true;

            int diff = Util.GetDayDiffBasedOnZeroKST(lastRecvDtm, Util.SyncUtcNow, Def.generalDefinition.dailyInitHour);
            return diff > 0 ? true : false;
        }

        public virtual bool IsCompleted()
        {
            // Reward가 없거나 조건이 Reward Table 진행 완료된 이벤트를 판단하여 오버라이딩
            return false;
        }
    }

    public class EventLoginTypeInfo : CEventInfoBase
    {
        public EventLoginTypeInfo()
        {
            // for LitJson
        }

        public EventLoginTypeInfo(SEventInfo sinfo) : base(sinfo) { }

        public override void UpdateInfo(SEventInfo sinfo)
        {
            // A null count means zero; a non-numeric string makes int.Parse throw FormatException.
            cnt = sinfo.cnt == null ? 0 : int.Parse(sinfo.cnt);
            lastRecvDtm = sinfo.lastRecvDtm;
        }

        /// <summary>
        /// If today's reward is still claimable, cnt is the index of the next reward. Otherwise
        /// today's reward was already taken, so the index of the one just received is cnt - 1. For
        /// example, cnt 3 gives 3 while claimable and 2 after claiming.
        /// </summary>
        public int GetCurrentRewardIdx()
        {
            bool isRewardable = GameData.EventInfo.IsEventRewardReceivable(eventId);
            if (isRewardable)
                return cnt;
            else
                return cnt - 1;
        }

        /// <summary>
        /// Only eventId and type are set; id, cnt and the dates keep their defaults until server
        /// data arrives through UpdateEventInfo.
        /// </summary>
        public static EventLoginTypeInfo CreateNewInfo(string eventId)
        {
            EventLoginTypeInfo info = new EventLoginTypeInfo();
            info.eventId = eventId;
            info.type = QuizEventType.login;
            return info;
        }

        /// <summary>
        /// Complete once cnt reaches the number of configured rewards. For example, with 7 rewards,
        /// cnt 7 is complete and cnt 6 is not.
        /// </summary>
        public override bool IsCompleted()
        {
            var loginEventRewards = Def.eventDefinition.loginEventRewards[eventId];
            return cnt >= loginEventRewards.eventRewards.Count;
        }
    }

    public class EventResearchTypeInfo : CEventInfoBase
    {
        public EventResearchTypeInfo()
        {
            // for LitJson
        }

        public EventResearchTypeInfo(SEventInfo sinfo) : base(sinfo) { }

        public override void UpdateInfo(SEventInfo sinfo)
        {
            cnt = sinfo.cnt == null ? 0 : int.Parse(sinfo.cnt);
        }

        /// <summary>
        /// A single recorded count marks a research event as complete.
        /// </summary>
        public override bool IsCompleted()
        {
            return cnt > 0;
        }

        public static EventResearchTypeInfo CreateNewInfo(string eventId)
        {
            EventResearchTypeInfo info = new EventResearchTypeInfo();
            info.eventId = eventId;
            info.type = QuizEventType.research;
            return info;
        }
    }

    public class EventOpenWebTypeInfo : CEventInfoBase
    {
        public EventOpenWebTypeInfo(SEventInfo sinfo) : base(sinfo) { }

        /// <summary>
        /// Open-web events carry only the fields set by the base constructor.
        /// </summary>
        public override void UpdateInfo(SEventInfo sinfo) { }
    }

    public class EventQuizTypeInfo : CEventInfoBase
    {
        /// <summary>
        /// Null means no ticket usage has been reported, and GetTicket then returns the full daily
        /// allowance.
        /// </summary>
        public DailyInitValue? ticketUseInfo;

        public EventQuizTypeInfo()
        {
            // for LitJson
        }

        public EventQuizTypeInfo(SEventInfo sinfo) : base(sinfo) { }

        public override void UpdateInfo(SEventInfo sinfo)
        {
            cnt = sinfo.cnt == null ? 0 : int.Parse(sinfo.cnt);
            ticketUseInfo = sinfo.ticketUseInfo;
            lastRecvDtm = sinfo.lastRecvDtm;
        }

        /// <summary>
        /// Remaining tickets are the daily allowance minus the value ticketUseInfo reports. For
        /// example, dayGetTicket 5 with a current value of 2 leaves 3.
        /// </summary>
        public int GetTicket()
        {
            if (ticketUseInfo == null)
                return Def.eventDefinition.quizRewards[eventId].dayGetTicket;
            return Def.eventDefinition.quizRewards[eventId].dayGetTicket - ticketUseInfo.Value.GetCurrentValue();
        }

        public static EventQuizTypeInfo CreateNewInfo(string eventId)
        {
            EventQuizTypeInfo info = new EventQuizTypeInfo();
            info.eventId = eventId;
            info.type = QuizEventType.quiz;
            return info;
        }

        /// <summary>
        /// Quiz rewards are never reported through this path; IsEventRewardReceivable also returns
        /// false for quiz before reaching here.
        /// </summary>
        public override bool IsRewardReceivable()
        {
            return false;
        }
    }

    public class EventDropTypeInfo : CEventInfoBase
    {
        public DailyInitValue? ticketUseInfo;
        public Dictionary<string, int> tokenMap = new Dictionary<string, int>();

        public EventDropTypeInfo()
        {
            // for LitJson
        }

        public EventDropTypeInfo(SEventInfo sinfo) : base(sinfo) { }

        public override void UpdateInfo(SEventInfo sinfo)
        {
            ticketUseInfo = sinfo.ticketUseInfo;
            // Only tickets and tokens are refreshed, so cnt and lastRecvDtm stay at their defaults
            // for drop events. tokenMap is replaced with the server's dictionary rather than
            // merged.
            tokenMap = sinfo.tokenMap;
        }

        public static EventDropTypeInfo CreateNewInfo(string eventId)
        {
            EventDropTypeInfo info = new EventDropTypeInfo();
            info.eventId = eventId;
            info.type = QuizEventType.drop;
            return info;
        }

        public int GetTicket()
        {
            if (ticketUseInfo == null)
                return Def.eventDefinition.drop[eventId].dayGetTicket;
            return Def.eventDefinition.drop[eventId].dayGetTicket - ticketUseInfo.Value.GetCurrentValue();
        }

        /// <summary>
        /// A token absent from the map counts as zero.
        /// </summary>
        public int GetTokenCnt(string tokenId)
        {
            if (tokenMap.ContainsKey(tokenId))
                return tokenMap[tokenId];
            return 0;
        }

        public override bool IsRewardReceivable()
        {
            return false;
        }
    }

    public class EventCoupleTypeInfo : CEventInfoBase
    {
        public DailyInitValue? ticketUseInfo;
        public DailyInitList<string> usedList;

        public EventCoupleTypeInfo()
        {
            // for LitJson
        }

        public EventCoupleTypeInfo(SEventInfo sinfo) : base(sinfo) { }

        public override void UpdateInfo(SEventInfo sinfo)
        {
            cnt = sinfo.cnt == null ? 0 : int.Parse(sinfo.cnt);
            ticketUseInfo = sinfo.ticketUseInfo;
            usedList = sinfo.usedList;
            lastRecvDtm = sinfo.lastRecvDtm;
        }

        public int GetTicket()
        {
            if (ticketUseInfo == null)
                return Def.eventDefinition.couple[eventId].dayGetTicket;
            return Def.eventDefinition.couple[eventId].dayGetTicket - ticketUseInfo.Value.GetCurrentValue();
        }

        /// <summary>
        /// A null list means no NPC has been used yet.
        /// </summary>
        public bool IsAlreadyUsedNpc(string npcId)
        {
            if (usedList == null)
                return false;
            return usedList.GetCurrentList().Contains(npcId);
        }

        public static EventCoupleTypeInfo CreateNewInfo(string eventId)
        {
            EventCoupleTypeInfo info = new EventCoupleTypeInfo();
            info.eventId = eventId;
            info.type = QuizEventType.couple;
            return info;
        }

        public override bool IsRewardReceivable()
        {
            return false;
        }
    }

    // 매달 변경되는 출석 이벤트
    public class EventAttendInfo : CEventInfoBase
    {
        public EventAttendInfo()
        {
            // for LitJson
        }

        public EventAttendInfo(SEventInfo sinfo) : base(sinfo) { }

        public override void UpdateInfo(SEventInfo sinfo)
        {
            cnt = sinfo.cnt == null ? 0 : int.Parse(sinfo.cnt);
            lastRecvDtm = sinfo.lastRecvDtm;
        }

        /// <summary>
        /// True once cnt has reached the length of the attendance reward table. For example, a
        /// 28-row table with cnt 28 means every row has been claimed.
        /// </summary>
        public bool IsRewardTableRolling()
        {
            return cnt >= Def.eventDefinition.attendReward[eventId].table.Count;
        }
        
        /// <summary>
        /// The event id comes from the currently applied attendance definition; id stays null, so
        /// startDtm is not derived.
        /// </summary>
        public static EventAttendInfo CreateNewAttendEvent()
        {
            EventAttendInfo info = new EventAttendInfo();
            info.type = QuizEventType.attend;
            info.eventId = Def.eventDefinition.GetAppliedAttendEventId();
            return info;
        }
    }
    
    public CEventInfo()
    {
        // for LitJson
    }

    /// <summary>
    /// Attendance entries are not applied inside the loop. Only the one whose id sorts latest by
    /// string.CompareTo is kept and applied after the loop, so older attendance records cannot
    /// overwrite newer ones. Every other kind is applied immediately in list order.
    /// </summary>
    public void UpdateEventInfo(List<SEventInfo> infos)
    {
        SEventInfo cinfo = null;
        
        foreach (var info in infos)
        {
            switch (info.type)
            {
                case QuizEventType.attend:
                    // 최신 이벤트 정보만 새로운 정보로 업데이트 한다.
                    if (cinfo == null || cinfo.id.CompareTo(info.id) < 0)
                        cinfo = info;
                    break;
                case QuizEventType.login:
                    CreateOrUpdateLoginEventInfo(info);
                    break;
                case QuizEventType.research:
                    CreateOrUpdateResearchEventInfo(info);
                    break;
                case QuizEventType.openWeb:
                    CreateOrUpdateOpenWebEventInfo(info);
                    break;
                case QuizEventType.quiz:
                    CreateOrUpdateQuizEventInfo(info);
                    break;
                case QuizEventType.drop:
                    CreateOrUpdateDropEventInfo(info);
                    break;
                case QuizEventType.couple:
                    CreateOrUpdateCoupleEventInfo(info);
                    break;
                default:
                    // An unknown type aborts the loop. Entries before it are already applied, and
                    // the pending attendance entry is not applied.
                    throw new Exception("undefined type=" + info.type);
            }
        }

        if (cinfo != null)
            CreateOrUpdateAttendInfo(cinfo);
    }

    /// <summary>
    /// The existing instance is updated in place rather than replaced, so references already handed
    /// out by the Get… accessors stay current.
    /// </summary>
    void CreateOrUpdateLoginEventInfo(SEventInfo sinfo)
    {
        if (!loginEvents.ContainsKey(sinfo.eventId))
            loginEvents[sinfo.eventId] = new EventLoginTypeInfo(sinfo);
        else
            loginEvents[sinfo.eventId].UpdateInfo(sinfo);
        
        allEvents[sinfo.eventId] = loginEvents[sinfo.eventId];
    }

    void CreateOrUpdateResearchEventInfo(SEventInfo sinfo)
    {
        if (!researchEvents.ContainsKey(sinfo.eventId))
            researchEvents[sinfo.eventId] = new EventResearchTypeInfo(sinfo);
        else
            researchEvents[sinfo.eventId].UpdateInfo(sinfo);
        
        allEvents[sinfo.eventId] = researchEvents[sinfo.eventId];
    }

    void CreateOrUpdateOpenWebEventInfo(SEventInfo sinfo)
    {
        if (!openWebEvents.ContainsKey(sinfo.eventId))
            openWebEvents[sinfo.eventId] = new EventOpenWebTypeInfo(sinfo);
        else
            openWebEvents[sinfo.eventId].UpdateInfo(sinfo);
        
        allEvents[sinfo.eventId] = openWebEvents[sinfo.eventId];
    }

    void CreateOrUpdateQuizEventInfo(SEventInfo sinfo)
    {
        if (!quizEvents.ContainsKey(sinfo.eventId))
            quizEvents[sinfo.eventId] = new EventQuizTypeInfo(sinfo);
        else
            quizEvents[sinfo.eventId].UpdateInfo(sinfo);
        
        allEvents[sinfo.eventId] = quizEvents[sinfo.eventId];
    }

    void CreateOrUpdateDropEventInfo(SEventInfo sinfo)
    {
        if (!dropEvents.ContainsKey(sinfo.eventId))
            dropEvents[sinfo.eventId] = new EventDropTypeInfo(sinfo);
        else
            dropEvents[sinfo.eventId].UpdateInfo(sinfo);
        
        allEvents[sinfo.eventId] = dropEvents[sinfo.eventId];
    }

    void CreateOrUpdateCoupleEventInfo(SEventInfo sinfo)
    {
        if (!coupleEvents.ContainsKey(sinfo.eventId))
            coupleEvents[sinfo.eventId] = new EventCoupleTypeInfo(sinfo);
        else
            coupleEvents[sinfo.eventId].UpdateInfo(sinfo);

        allEvents[sinfo.eventId] = coupleEvents[sinfo.eventId];
    }

    /// <summary>
    /// UpdateInfo copies only cnt and lastRecvDtm, so an existing attend keeps its eventId, id and
    /// startDtm.
    /// </summary>
    void CreateOrUpdateAttendInfo(SEventInfo sinfo)
    {
        if (attend == null)
            attend = new EventAttendInfo(sinfo);
        else
            attend.UpdateInfo(sinfo);
    }

    public bool IsAttendEventReceivable()
    {
        var attendInfo = GetCurrentEventAttendInfo();
        return attendInfo.IsRewardReceivable();
    }

    /// <summary>
    /// Creates the attendance entry on first use. A rollover happens when a reward is receivable
    /// today and the whole table has been claimed. The stored attend is then moved in place to the
    /// currently applied event id, with cnt reset to 0. For example, with a 28-row table, cnt 28
    /// and a new day gives cnt 0 under the applied id. Because EventAttendInfo does not override
    /// IsCompleted, receivability here depends only on the day difference.
    /// </summary>
    public EventAttendInfo GetCurrentEventAttendInfo()
    {
        if (attend == null)
            attend = EventAttendInfo.CreateNewAttendEvent();
        
        var attendInfo = attend;
        bool received = attendInfo.IsRewardReceivable();
        
        if (received && attendInfo.IsRewardTableRolling())
        {
            attendInfo.eventId = Def.eventDefinition.GetAppliedAttendEventId();
            attendInfo.cnt = 0;
            return attendInfo;
        }
        return attendInfo;
    }

    /// <summary>
    /// Ids missing from the event definitions are never receivable.
    /// </summary>
    public bool IsEventRewardReceivable(string eventId)
    {
        if (!Def.eventDefinition.events.ContainsKey(eventId))
            return false;
        
        if (Def.eventDefinition.events[eventId].type == QuizEventType.gemFevertime)
        {
            // The gem fevertime reward depends on the account's accumulated gem usage, not on
            // allEvents. rewardCnt clamps the claimed-reward index to the last table row. A reward
            // exists while that index is below the row count and usage strictly exceeds the row's
            // gemCnt. For example, with thresholds [100, 300], index 1 and usage 350 give true,
            // usage 300 gives false, and index 2 gives false.
            var prototype = Def.eventDefinition.gemFevertime[eventId];
            int amt = GameData.Account.accmGemUsageInfo.GetAmt();
            int index = GameData.Account.accmGemUsageInfo.GetRewardCnt();
            int rewardCnt = Mathf.Min(index, prototype.gemConsumeRewards.Count-1);
            bool isRewardExist = index < prototype.gemConsumeRewards.Count && amt > prototype.gemConsumeRewards[rewardCnt].gemCnt;
            return isRewardExist;
        }

        // quiz와 drop은 행운의 룰렛이므로 논외
        // couple은 IsCompleted가 항상 false, ticket이 남았으면 재사용 가능한게 정상
        if (Def.eventDefinition.events[eventId].type == QuizEventType.quiz)
            return false;
        // Open-web events never report a receivable reward here.
        if (Def.eventDefinition.events[eventId].type == QuizEventType.openWeb)
            return false;

        // IsRewardReceivable에서 FixedTerm, RollingTime 포함해서 valid한지 체크 하므로
        // 만약 CEventInfo에서 해당 이벤트 정보가 없으면 아직 체크를 안한 이벤트이므로
        // IsValidPeriod를 콜해서 IsRewardReceivable 여부를 판단한다.
        if (!allEvents.ContainsKey(eventId))
            return Def.eventDefinition.IsValidPeriod(eventId);
        
        // Dispatches to the per-type override, so drop and couple always yield false here, while
        // login and research use the base period, completion and day checks.
        return allEvents[eventId].IsRewardReceivable();
    }

    /// <summary>
    /// This and the accessors below create and register an empty entry when the id is unknown, so a
    /// call alone adds the id to allEvents and to later counts.
    /// </summary>
    public EventLoginTypeInfo GetLoginEventInfo(string eventId)
    {
        if (!loginEvents.ContainsKey(eventId))
        {
            loginEvents[eventId] = EventLoginTypeInfo.CreateNewInfo(eventId);
            allEvents[eventId] = loginEvents[eventId];
        }
        
        return loginEvents[eventId];
    }

    public EventResearchTypeInfo GetResearchEventInfo(string eventId)
    {
        if (!researchEvents.ContainsKey(eventId))
        {
            researchEvents[eventId] = EventResearchTypeInfo.CreateNewInfo(eventId);
            allEvents[eventId] = researchEvents[eventId];
        }
        
        return researchEvents[eventId];
    }

    public EventQuizTypeInfo GetCurrentQuizEventInfo(string eventId)
    {
        if (!quizEvents.ContainsKey(eventId))
        {
            quizEvents[eventId] = EventQuizTypeInfo.CreateNewInfo(eventId);
            allEvents[eventId] = quizEvents[eventId];
        }
        
        return quizEvents[eventId];
    }

    public EventDropTypeInfo GetCurrentDropEventInfo(string eventId)
    {
        if (!dropEvents.ContainsKey(eventId))
        {
            dropEvents[eventId] = EventDropTypeInfo.CreateNewInfo(eventId);
            allEvents[eventId] = dropEvents[eventId];
        }

        return dropEvents[eventId];
    }

    public EventCoupleTypeInfo GetCurrentCoupleEventInfo(string eventId)
    {
        if (!coupleEvents.ContainsKey(eventId))
        {
            coupleEvents[eventId] = EventCoupleTypeInfo.CreateNewInfo(eventId);
            allEvents[eventId] = coupleEvents[eventId];
        }

        return coupleEvents[eventId];
    }

    /// <summary>
    /// Returns the first receivable key met while enumerating allEvents, or null when none is
    /// receivable or the map is empty; attendance is not considered.
    /// </summary>
    public string GetOneEventReceivable()
    {
        string eventId = null;
        foreach (var kv in allEvents)
        {
            if (IsEventRewardReceivable(kv.Key))
            {
                eventId = kv.Key;
                break;
            }
        }
        
        return eventId;
    }

    /// <summary>
    /// Counts events, not rewards: each receivable event adds one regardless of how many rewards it
    /// holds.
    /// </summary>
    public int GetReceivableRewardCnt()
    {
        int rewardCnt = 0;
        foreach (var kv in allEvents)
        {
            if (IsEventRewardReceivable(kv.Key))
                ++rewardCnt;
        }

        return rewardCnt;
    }

    /// <summary>
    /// Login and research use the accessors, which may create and register an empty entry as a side
    /// effect. Hotdeal completion comes from the account's purchase record, and every other type
    /// reports false.
    /// </summary>
    public bool IsCompleted(QuizEventType type, string eventId)
    {
        CEventInfoBase info = null;
        switch (type)
        {
            case QuizEventType.login:
                info = GetLoginEventInfo(eventId);
                break;
            case QuizEventType.research:
                info = GetResearchEventInfo(eventId);
                break;
            case QuizEventType.hotdeal:
                return GameData.Account.IsAlreadyPurchasedHotdeal(eventId);
            default:
                return false;
        }
        
        // info is always set here, because only the login and research cases fall through to this
        // line.
        return info.IsCompleted();
    }
}
