public enum NoticeType
{
	Rolling,
}
