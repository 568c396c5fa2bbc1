/// <summary>
/// Kinds of notice; Rolling is the only one declared.
/// </summary>
public enum NoticeType
{
	Rolling,
}
