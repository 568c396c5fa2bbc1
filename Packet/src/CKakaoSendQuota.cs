/*
 * Decides whether a Kakao message of a given kind may be sent, using a quota record per kind: a
 * daily send counter and a map of the last send time to each target. Each query picks the record
 * for the kind, treats a missing record as no history, and compares against limits from
 * Def.generalDefinition and Util.SyncUtcNow.
 */
using System;
using System.Collections.Generic;

public class CKakaoSendQuota
{
    public enum KakaoMsgType
    {
        Invite,
        Msg,
        Group,
    }
    
    public CKakaoSendQuotaInfo inviteInfo;
    public CKakaoSendQuotaInfo msgInfo;
    public CKakaoSendQuotaInfo groupInfo;

    public CKakaoSendQuota()
    {
    }
    
    /// <summary>
    /// The daily quota is checked before the per-target cooldown, so reason reports the quota
    /// first. Example: a quota of 30 with 30 sends today returns false with ExceedKakaoDailyQuota
    /// whatever kakaoId is.
    /// </summary>
    public bool CanSendKakaoMsg(KakaoMsgType type, string kakaoId, out string reason)
    {
        reason = null;
        
        CKakaoSendQuotaInfo info = GetKakaoQuotaInfo(type);

        if (info == null)
            return true;

        if (info.cnt.GetCurrentValue() >= Def.generalDefinition.GetKakaoMsgDailyQuota(type))
        {
            reason = "ExceedKakaoDailyQuota";
            return false;
        }

        if (info.sendMap.ContainsKey(kakaoId))
        {
            DateTime lastSendDtm = info.sendMap[kakaoId];
            DateTime nextSendableDtm = Def.generalDefinition.GetNextSendableDtm(type, lastSendDtm);
            if (nextSendableDtm > Util.SyncUtcNow)
            {
                reason = "CantSendSameTargetDuring";
                return false;
            }

            return true;
        }

        return true;
    }

    /// <summary>
    /// Returns null when the server sent no record for the kind; an enum value outside the three
    /// throws.
    /// </summary>
    private CKakaoSendQuotaInfo GetKakaoQuotaInfo(KakaoMsgType type)
    {
        CKakaoSendQuotaInfo info = null;

        switch (type)
        {
            case KakaoMsgType.Invite:
                info = inviteInfo;
                break;
            case KakaoMsgType.Msg:
                info = msgInfo;
                break;
            case KakaoMsgType.Group:
                info = groupInfo;
                break;
            default:
                throw new Exception("undefined kakao msg type = " + type);
        }

        return info;
    }

    /// <summary>
    /// True while the target is still inside its cooldown since the last send.
    /// </summary>
    public bool IsAlreadySended(KakaoMsgType type, string kakaoId)
    {
        var info = GetKakaoQuotaInfo(type);
        if (info == null)
            return false;
        
        if (info.sendMap.ContainsKey(kakaoId))
        {
            DateTime lastSendDtm = info.sendMap[kakaoId];
            DateTime nextSendableDtm = Def.generalDefinition.GetNextSendableDtm(type, lastSendDtm);
            return Util.SyncUtcNow < nextSendableDtm;
        }
        
        return false;
    }

    public DateTime GetNextSendableDtmForSameTarget(KakaoMsgType type, string kakaoId)
    {
        var info = GetKakaoQuotaInfo(type);
        if (info == null || !info.sendMap.ContainsKey(kakaoId))
            return Util.SyncUtcNow.AddMinutes(1); // Util.IsAlreadySendingKakaoMsg에서 호출되는 곳에서 날짜 차이 검사를 1분까지만 허용하기 때문에 1분을 리턴하지 않으면 항상 true가 되어 다음 카카오 메시지를 못보내는 버그 차단
        
        return Def.generalDefinition.GetNextSendableDtm(type, info.sendMap[kakaoId]);
    }

    /// <summary>
    /// Gives the next reset time of the daily counter.
    /// </summary>
    public DateTime GetNextSendableDtmForDailyLimit(KakaoMsgType type)
    {
        var info = GetKakaoQuotaInfo(type);
        if (info == null)
            return Util.SyncUtcNow.AddMinutes(1); // Util.IsAlreadySendingKakaoMsg에서 호출되는 곳에서 날짜 차이 검사를 1분까지만 허용하기 때문에 1분을 리턴하지 않으면 항상 true가 되어 다음 카카오 메시지를 못보내는 버그 차단
        
        return info.cnt.GetNextInitDtm();    
    }

    public bool IsExceedDailySendLimit(KakaoMsgType type)
    {
        int quota = Def.generalDefinition.GetKakaoMsgDailyQuota(type);
        var info = GetKakaoQuotaInfo(type);
        if (info == null)
            return false;
        return info.cnt.GetCurrentValue() >= quota;
    }

    public class CKakaoSendQuotaInfo
    {
        public Dictionary<string, DateTime> sendMap; // key: kakaoId, value: send datetime
        /// <summary>
        /// Starts at 0, and its GetCurrentValue is compared against the daily quota.
        /// </summary>
        public DailyInitValue cnt = new DailyInitValue(0);
    }

    /// <summary>
    /// Counts distinct invited targets in sendMap, not today's sends.
    /// </summary>
    public int GetKakaoInviteCnt()
    {
        if (inviteInfo == null)
            return 0;
        return inviteInfo.sendMap.Count;
    }
}
