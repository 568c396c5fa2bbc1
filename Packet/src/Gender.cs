// m = 0, w = 1: LayeredAvatar.cs and SingleModeStageResultPanel.cs read (int)gender == 0 as male.
public enum Gender
{
	/// <summary>
	/// Order fixes the ints, so inserting a member before w shifts it.
	/// </summary>
	m,
	w,
}
