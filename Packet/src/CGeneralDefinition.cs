using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds general settings data. Field initializers such as KeyInfo's limit 20 and replenishSec 360
/// apply only when nothing assigns those fields.
/// </summary>
public class CGeneralDefinition {
    public class KeyInfo {
        // 사용 키의 기본 제한.
        public int limit = 20;
        // 사용 키 1개 충전 되는 데 걸리는 시간. (던전도)
        public float replenishSec = 360;
    }

    public class LobbyInfo {
        // 채널별 최대 게임방 수.
        public int gameRoomNumberPerChannel;

        // 리프레시 주기별로 받아오는 방의 개수.
        public int gameRoomChunkSizeForSync;

        // 방 최대 인원.
        public int gameRoomMaxMemberNum;

        // 방을 선택했을 때 채널의 최저 캐릭터 보유 수가 다음보다 크면 차단.
        public int gameRoomUpperNeededCnt;

        // 방을 선택했을 때 채널의 최고 캐릭터 보유 수가 다음보다 적으면 차단.
        public int gameRoomBottomNeededCnt;

        // gameRoom chunk 캐시는 다음 시간 이내이면 유효.
        public int gameRoomChunkCacheValidInSec;
    }

    public class Energy {
        // 에너지 회복 시간 (초).
        public int energyRechargeSec;
        // 에너지 소모 수.
        public int energyCostSingleMode;
        public int energyCostContest;
        public int energyCostPictorialAppraisal;
        public int energyCostAudition;
        // 레벨업시 에너지 보상.
        public int energyLevelUpReward;
    }

    public class Friend {
        public int maxGameFriend;
    }

    public class StartStoryPrototype {
        public string stKey;
        public string bgKey;
        public string param;
    }

    public class StartEventPushPrototype {
        public int giftCnt;
        public bool receptible;
        public int min;
        public bool resetTimeWhenLogin;

        public string title;
        public string text;
    }

    // 카카오 메시지 첨부용 템플릿
    public class KakaoMsgTemplatePrototype {
        // 일반 템플릿
        public string normalTmpl;
        // 이미지 첨부용 템플릿
        public string imageTmpl;
        // 그룹채팅용 템플릿
        public string groupTmpl;

        public string inviteTmpl;
    }

    public class KakaoMsgQuotaPrototype {
        // 하루에 보낼 수 있는 초대 메시지 최대 횟수
        public int dailyInviteQuota;
        // 하루에 보낼 수 있는 메시지 최대 횟수
        public int dailyMsgQuota;
        // 하루에 보낼 수 있는 그룹 채팅 최대 횟수
        public int dailyGroupQuota;

        // 이전 개별 발송 이후 다음 발송하기 까지 쿨타임 (분 단위)
        public int sameInviteQuotaMin;
        public int sameMsgQuotaMin;
        public int sameGroupQuotaMin;
    }

    public class CacheSizePrototype {
        public int hdABCacheSize;
        /// <summary>
        /// The byte limits are long so that values above int range fit.
        /// </summary>
        public long hdABCacheLimitBytes;
        public int sdABCacheSize;
        public long sdABCacheLimitBytes;

        public int hdRSCacheSize;
        public long hdRSCacheLimitBytes;
        public int sdRSCacheSize;
        public long sdRSCacheLimitBytes;

        public int hdLiaCacheSize;
        public long hdLiaCacheLimitBytes;
        public int sdLiaCacheSize;
        public long sdLiaCacheLimitBytes;
    }

    public int brandnewItemPeriodDay;
    public int sbToCaptureDateRate;
    public int accountNameLengthLimit;
    public int characterNameLengthLimit;

    // 콘텐츠 오픈 메인 에피소드 번호.
    public int openEpisodeNum;
    // 메인 공지 노출 횟수.
    public int mainNotiNum;
    // 회원 탈퇴 대기 기간 (일).
    public int unregWaitingDay;
    // 회원 탈퇴 금지 캐쉬.
    public int unregForbiddenCash;
    // 공지 보였다 내려가는 시간.
    public int noticeShowingTermSecs;

    /*
        일간 리셋 시간. 실제 리모트에 7 을 입력하면 7시간 후로 +7한 시간, 즉 오전 7시마다가 아니라 오후 2시마다 리셋한다.
        일간 리셋 미션의 case 는 mission api 호출 시 미션 자체에 등록 된 리셋 시간을 비교하지만 당장 쓰이는 곳이 없으므로
        리셋 미션은 아직 정의된 리셋시간 보다도 이 setting 을 먼저 따른다.
    */
    public int dailyInitHour;

    /// <summary>
    /// Default of 20 * 60 = 1200 seconds, which is 20 minutes.
    /// </summary>
    public float heartBeatSec = 20 * 60;

    public int pictorialQuality;
    // 남자 캐릭터가 현재 버전에서 데이트 가능한 스테이지 수.
    public int maleAvailableStageNum;

    public string mainBgName;
    public bool autoPopupEventPanel;

    public int preloadVoiceChapter_w;
    public int preloadVoiceChapter_m;

    public KeyInfo keyInfo;
    public LobbyInfo lobby;
    public Energy energy;
    public Friend friend;

    public List<StartStoryPrototype> startStory;
    public Dictionary<int, List<bool>> probTable;
    public Dictionary<string, string> url;  // 문의 하기 URL.
    public List<StartEventPushPrototype> startEventPush;

    public KakaoMsgTemplatePrototype kakaoMsgTemplate;
    public KakaoMsgQuotaPrototype kakaoMsgQuota;

    public string selvolorSalt;
    public List<string> preloadAbNames;
    public Dictionary<string, float> voiceAbAmount;

    public CacheSizePrototype cacheSize;

    /// <summary>
    /// Only Invite, Msg and Group are mapped, and any other value throws. kakaoMsgQuota must be set
    /// before this is called.
    /// </summary>
    public int GetKakaoMsgDailyQuota(CKakaoSendQuota.KakaoMsgType type) {
        switch (type) {
            case CKakaoSendQuota.KakaoMsgType.Invite:
                return kakaoMsgQuota.dailyInviteQuota;
            case CKakaoSendQuota.KakaoMsgType.Msg:
                return kakaoMsgQuota.dailyMsgQuota;
            case CKakaoSendQuota.KakaoMsgType.Group:
                return kakaoMsgQuota.dailyGroupQuota;
            default:
                throw new Exception("undefined kakao msg type = " + type);
        }
    }

    /// <summary>
    /// These values are in minutes, and GetNextSendableDtm adds them to the last send time.
    /// </summary>
    private int GetKakaoMsgSameTargetQuota(CKakaoSendQuota.KakaoMsgType type) {
        switch (type) {
            case CKakaoSendQuota.KakaoMsgType.Invite:
                return kakaoMsgQuota.sameInviteQuotaMin;
            case CKakaoSendQuota.KakaoMsgType.Msg:
                return kakaoMsgQuota.sameMsgQuotaMin;
            case CKakaoSendQuota.KakaoMsgType.Group:
                return kakaoMsgQuota.sameGroupQuotaMin;
            default:
                throw new Exception("undefined kakao msg type = " + type);
        }
    }

    /// <summary>
    /// Returns when this message type may next be sent to the same target: lastSended plus the
    /// type's cooldown in minutes. If lastSended is null, it returns one minute before the current
    /// synced time, so sending is allowed at once. Example: Invite with sameInviteQuotaMin 30 and
    /// lastSended 10:00 gives 10:30.
    /// </summary>
    public DateTime GetNextSendableDtm(CKakaoSendQuota.KakaoMsgType type, DateTime lastSended) {
        if (lastSended.IsNull()) return Util.SyncUtcNow.AddMinutes(-1);
        int minutes = GetKakaoMsgSameTargetQuota(type);
        return lastSended.AddMinutes(minutes);
    }
}
