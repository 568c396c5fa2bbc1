/// <summary>
/// Static counting functions, one for each alarm kind, each returning how many things are waiting
/// for the player. Several of them turn a yes/no check into 0 or 1.
/// </summary>
public class HelperAlarmUpdaters {
    public static int GetAttendEventRewardCnt() {
        return GameData.EventInfo.IsAttendEventReceivable() ? 1 : 0;
    }

    public static int GetLoginEventRewardCnt() {
        return GameData.EventInfo.GetReceivableRewardCnt();
    }

    public static int GetMissionRewardCnt() {
        return GameData.MissionInfo.GetAvailableMissionRewardCnt();
    }

    public static int GetCollectionRewardCnt() {
        return GameData.Character.GetCollectionRewardCnt();
    }

    public static int GetPictorialAppraisedRewardCnt() {
        return GameData.GetPictorialAppraisedRewardCnt();
    }

    /// <summary>
    /// Counts the chapters in the single-mode definition whose NPC request exists and whose
    /// requested costume the player already owns.
    /// </summary>
    public static int GetSingleModeNpcRequestCnt() {
        int cnt = 0;
        foreach (var shortChapter in Def.singleModeDefinition.chapters) {
            var npcRequest = GameData.Character.GetNpcRequest(shortChapter.Key);
            if (npcRequest != null && GameData.Items.HaveItemByItemId(npcRequest.costume)) {
                cnt++;
            }
        }

        return cnt;
    }

    public static int GetAuditionRewardCnt() {
        var recordRewardReceivableIds = GameData.Account.auditionInfo.GetRecordRewardReceivableIds();
        return recordRewardReceivableIds.Count;
    }

    public static int GetDailyMissionRewardCnt() {
        // The daily, grow, challenge and collect counts share one call and differ only in the tab
        // type.
        return GameData.MissionInfo.GetMissionRewardsCntByType(CMissionDefinition.MissionTabType.daily);
    }

    public static int GetGrowMissionRewardCnt() {
        return GameData.MissionInfo.GetMissionRewardsCntByType(CMissionDefinition.MissionTabType.grow);
    }

    public static int GetChallengeMissionRewardCnt() {
        return GameData.MissionInfo.GetMissionRewardsCntByType(CMissionDefinition.MissionTabType.challenge);
    }

    public static int GetCollectMissionRewardCnt() {
        return GameData.MissionInfo.GetMissionRewardsCntByType(CMissionDefinition.MissionTabType.collect);
    }

    /// <summary>
    /// Both CanReceive and Testing light the badge; any other state gives 0.
    /// </summary>
    public static int GetEnqueteNotiCnt() {
        var state = Def.enqueteDefinition.GetEnqueteState();
        if (state == EnqueteState.CanReceive || state == EnqueteState.Testing) {
            return 1;
        }
        else {
            return 0;
        }
    }

    public static int GetRouletteCnt() {
        // Friend roulette availability is a yes/no check, so this contributes at most 1.
        return GameData.Account.rouletteInfo.IsFriendRouletteGettable() ? 1 : 0;
    }

    public static int GetFamilyEnableCelebrateCnt() {
        return FamilyManager.GetFamilyEnableCelebrateCnt();
    }

    public static int GetLevelupPkgRecievableCnt() {
        int cnt = 0;
        if (GameData.Account.IsLevelupPkgJoined()) {
            // Checks each defined level-up package by index, and only for a player who has joined.
            // Otherwise the count stays 0.
            for (var pkgIndex = 0; pkgIndex < Def.stockDefinition_c.levelupPkg.Count; pkgIndex++) {
                if (GameData.Account.IsLevelupPkgReceivable(pkgIndex))
                    ++cnt;
            }
        }

        return cnt;
    }
}
