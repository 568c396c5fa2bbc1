/*
 * Holds one notice; CompareTo orders by regDate descending, so a sorted list puts the newest
 * first.
 */
using System;

public struct CNotice : IComparable<CNotice>
{
    public string id;
    public DateTime startDate;
    public DateTime endDate;
    public DateTime regDate;
    public NoticeType type;
    public string title;
    public string content;

    public int CompareTo(CNotice other) {
        return other.regDate.CompareTo(regDate);
    }
}
