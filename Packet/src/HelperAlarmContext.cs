/*
 * Shows a small count badge for one kind of pending reward or notice, chosen by the serialized
 * type. Awake spawns the badge prefab as a child and binds the matching counting function from
 * HelperAlarmUpdaters. UpdateCnt, called from outside, runs that function. It shows the badge with
 * the count when the count is positive and hides this whole object otherwise.
 */
using System;
using UnityEngine;

public class HelperAlarmContext : MonoBehaviour {

    #region declaration

    /// <summary>
    /// Awake maps each value to one counting function. A new value needs its own case there, or
    /// Awake throws.
    /// </summary>
    public enum HelperAlarmType {
        AttendEvent, // 출석부
        LoginEvent, // 접속 이벤트
        Mission,
        Collection, // 도감
        PictorialAppraised, // 화보 평가
        SingleModeNpcRequest, // 개인챕터 npc 보상
        Audition,
        DailyMission,
        GrowMission,
        ChallengeMission,
        CollectMission,
        Enquete,
        Roulette,
        Family,
        LevelupPkg,
    }
    
    private HelperAlarmScript _helperAlarmScript;

    [SerializeField] private HelperAlarmType _type;
    /// <summary>
    /// Returns the number to display. It stays null until Awake binds it.
    /// </summary>
    private Func<int> updater = null;

    #endregion

    #region connect ui
    
    void Awake() {
        // Loaded synchronously from Resources through the shared asset cache.
        var obj = MonoSingleton<CachedAsset>.instance.GetAssetNow<HelperAlarmScript>(AssetWhere.Resource,
            "Prefab/UIComponent/HelperAlarm");

        _helperAlarmScript = Instantiate(obj);
        // Parented without keeping its transform, then its local position, scale and rotation are
        // reset so the badge sits exactly on this object.
        Util.SetParentNoPreservingLocalTransform(_helperAlarmScript.transform, transform);
        _helperAlarmScript.transform.localPosition = Vector2.zero;
        _helperAlarmScript.transform.localScale = Vector2.one;
        _helperAlarmScript.transform.localEulerAngles = Vector2.zero;

        switch (_type) {
            case HelperAlarmType.AttendEvent:
                updater = HelperAlarmUpdaters.GetAttendEventRewardCnt;
                break;
            case HelperAlarmType.LoginEvent:
                updater = HelperAlarmUpdaters.GetLoginEventRewardCnt;
                break;
            case HelperAlarmType.Mission:
                updater = HelperAlarmUpdaters.GetMissionRewardCnt;
                break;
            case HelperAlarmType.Collection:
                updater = HelperAlarmUpdaters.GetCollectionRewardCnt;
                break;
            case HelperAlarmType.Audition:
                updater = HelperAlarmUpdaters.GetAuditionRewardCnt;
                break;
            case HelperAlarmType.PictorialAppraised:
                updater = HelperAlarmUpdaters.GetPictorialAppraisedRewardCnt;
                break;
            case HelperAlarmType.SingleModeNpcRequest:
                updater = HelperAlarmUpdaters.GetSingleModeNpcRequestCnt;
                break;
            case HelperAlarmType.DailyMission:
                updater = HelperAlarmUpdaters.GetDailyMissionRewardCnt;
                break;
            case HelperAlarmType.GrowMission:
                updater = HelperAlarmUpdaters.GetGrowMissionRewardCnt;
                break;
            case HelperAlarmType.ChallengeMission:
                updater = HelperAlarmUpdaters.GetChallengeMissionRewardCnt;
                break;
            case HelperAlarmType.CollectMission:
                updater = HelperAlarmUpdaters.GetCollectMissionRewardCnt;
                break;
            case HelperAlarmType.Enquete:
                updater = HelperAlarmUpdaters.GetEnqueteNotiCnt;
                break;
            case HelperAlarmType.Roulette:
                updater = HelperAlarmUpdaters.GetRouletteCnt;
                break;
            case HelperAlarmType.Family:
                updater = HelperAlarmUpdaters.GetFamilyEnableCelebrateCnt;
                break;
            case HelperAlarmType.LevelupPkg:
                updater = HelperAlarmUpdaters.GetLevelupPkgRecievableCnt;
                break;
            default:
                // Every declared member has a case, so this throws only when _type holds a number
                // outside the enum.
                throw new Exception("undefined HelperAlarmType! " + _type);
        }
    }

    #endregion

    #region logic

    /// <summary>
    /// Has an effect only after Awake; callers decide when counts are refreshed.
    /// </summary>
    public void UpdateCnt() {
        // If no function was bound (Awake has not run, or it threw), the object is hidden instead
        // of calling a null delegate.
        if (updater == null) {
            gameObject.SetActive(false);
            return;
        }

        var cnt = updater();
        // Zero or negative counts hide the whole object, badge included.
        if (cnt > 0) {
            gameObject.SetActive(true);
            _helperAlarmScript.SetText(cnt);
        }
        else {
            gameObject.SetActive(false);
        }
    }
    
    #endregion

}
