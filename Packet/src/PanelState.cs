/// <summary>
/// States a panel can be in: on top, in back, or moving between them.
/// </summary>
public enum PanelState
{
	Appearing,
	Top,
	Disappearing,
	Undefined,
	ActiveInBack,
	DeActiveInBack,
	Uncovering,
}
