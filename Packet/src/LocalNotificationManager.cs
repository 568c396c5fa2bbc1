/*
 * Schedules and cancels device notifications for the new-start login event.
 * SetLocalNotificationForNewStartEvent picks the push entries that match the current gift count
 * and receivable state and cancels their pending notifications. If push is enabled, it reschedules
 * them and stores each fire time in PlayerPrefs under the entry title. Notification ids are the
 * CRC32 of that title, so cancel and set address the same notification.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LocalNotificationManager : Singleton<LocalNotificationManager> {
    public void SetLocalNotificationForNewStartEvent() {
        var key = "newStartReward";
        var canReceive = GameData.EventInfo.IsEventRewardReceivable(key);
        var cnt = GameData.EventInfo.GetLoginEventInfo(key).cnt;
        
        var timestamp = Util.GetCurrentUtcTimestamp();
        var invalidList = new List<CGeneralDefinition.StartEventPushPrototype>();

        foreach (var ele in Def.generalDefinition.startEventPush) {
            if (ele.giftCnt == cnt && ele.receptible == canReceive) {
                if (!ele.resetTimeWhenLogin) {
                    // A missing key defaults to 10 seconds ago, so an entry that was never
                    // scheduled counts as past and is selected. Entries whose stored time is still
                    // ahead are left pending.
                    var timePushed = PlayerPrefs.GetInt(ele.title, timestamp - 10);
                    if (timePushed < timestamp) {
                        invalidList.Add(ele);
                    }
                }
                else {
                    invalidList.Add(ele);
                }
            }
        }

        // cancel selected notification
        var idList = new List<int>();
        foreach (var ele in invalidList) {
            var notificationId = CRC32.Calc(ele.title);
            idList.Add(notificationId);
        }

        if (!idList.IsNullOrEmpty()) {
            PhoneInterface.nativeProvider.CancelNotifications(idList);
        }

        // Cancelling runs even when push is disabled; only the rescheduling stops here.
        if (!Seltaria.SeltariaSDK.Instance.PushServiceEnabled) {
            return;
        }

        foreach (var ele in invalidList) {
            var notificationId = CRC32.Calc(ele.title);
            var notifyDelayMinutes = ele.min;

            if (!Seltaria.SeltariaSDK.Instance.AllowedNightPush) {
                var notifyTime = Util.SyncNow.AddMinutes(notifyDelayMinutes);
                if (IsBetweenNightAlarm(notifyTime)) {
                    // A fire time from 21:00 through 08:59 is moved 12 hours later. For example,
                    // 22:30 becomes 10:30 the next day.
                    notifyDelayMinutes += 24 * 60 / 2; //12시간 추가한다.
                }
            }
            
            PhoneInterface.nativeProvider.SetNotification(
                notificationId,
                Application.productName,
                string.Format(ST.Get(ele.text), GameData.Account.name),
                notifyDelayMinutes
            );

            // Stores the expected fire time in seconds, which the next call compares against its
            // timestamp.
            PlayerPrefs.SetInt(ele.title, timestamp + notifyDelayMinutes * 60);
        }
    }
    
    
    public void UnsetLocalNotificationForNewStartEvent(int giftCnt) {
        var idList = new List<int>();

        // Cancels every start-event entry and deletes its stored time, whatever the gift count.
        foreach (var ele in Def.generalDefinition.startEventPush) {
            var notificationId = CRC32.Calc(ele.title);
            
            PlayerPrefs.DeleteKey(ele.title);
            idList.Add(notificationId);
        }
        
        if (!idList.IsNullOrEmpty()) {
            PhoneInterface.nativeProvider.CancelNotifications(idList);
        }
    }

    private bool IsBetweenNightAlarm(DateTime dtm) {
        if (dtm.Hour >= 21 || dtm.Hour <= 8) {
            return true;
        }

        return false;
    }
    
}
