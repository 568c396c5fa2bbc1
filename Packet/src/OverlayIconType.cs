/// <summary>
/// Two kinds of overlay icon: recommend and remark.
/// </summary>
public enum OverlayIconType
{
	recommend,
	remark,
}
