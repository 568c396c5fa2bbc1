/// <summary>
/// Lifecycle events of a panel, from appearing through being covered to disappearing.
/// </summary>
public enum PanelEventType
{
	AppearStart,
	AppearFinish,
	DisappearStart,
	DisappearFinish,
	Covered,
	HideByCover,
	UncoverStart,
	UncoverFinish,
	UncoverWithModal,
	Running,
}
