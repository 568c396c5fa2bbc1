using System.Collections.Generic;
using System;

/// <summary>
/// Filters the notice list down to those that apply at a given time and platform and have not been
/// viewed today. Results are sorted by priority.
/// </summary>
public class CNoticeDefinition {
    public enum NoticePlatformType {
        all,
        android,
        ios
    }

    public class NoticePrototype : IComparable<NoticePrototype>{
        public string id;
        public DateTime startDate;
        public DateTime endDate;
        public NoticePlatformType platform;
        public string imgUrl;
        public string linkUrl;
        public int priority;
        public bool addUid;

        /// <summary>
        /// Sorting puts the lower priority values first.
        /// </summary>
        public int CompareTo(NoticePrototype obj) {
            return priority - obj.priority;
        }
    }

    public List<NoticePrototype> notices;

    public List<NoticePrototype> GetAppliedNotices(DateTime dtm) {
        var appliedNotices = new List<NoticePrototype>();
        var current = Util.SyncUtcNow;

        foreach (var notice in notices) {
            // The window includes startDate and excludes endDate.
            if (dtm >= notice.startDate && dtm < notice.endDate) {
                // Platform 0 (all) shows everywhere. Any other value must equal the OS string by
                // enum name.
                if (notice.platform != 0 && PhoneInterface.GetOS() != notice.platform.ToString())
                    continue;

                var noticeKey = GetNoticeLastViewKey(notice.id);

                // The stored value is a Unix timestamp read back as an int; a day difference of
                // zero or less from now hides the notice until the next day.
                if (UnityEngine.PlayerPrefs.HasKey(noticeKey)) {
                    var lastView = UnityEngine.PlayerPrefs.GetInt(noticeKey);
                    var lastViewDateTime = Util.UnixTimeStampToDateTime(lastView);

                    if (Util.GetDayDiffBasedOnZeroKST(lastViewDateTime, current) <= 0)
                        continue;
                }

                appliedNotices.Add(notice);
            }
        }

        appliedNotices.Sort();
        return appliedNotices;
    }

    public string GetNoticeLastViewKey(string id) {
        // PlayerPrefs key under which a notice's last view time is stored.
        return id + "_LastView";
    }
}
