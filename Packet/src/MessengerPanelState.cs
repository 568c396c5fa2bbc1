/// <summary>
/// Panel modes passed to the panel state callback: Tab or Talk.
/// </summary>
public enum MessengerPanelState
{
	Tab,
	Talk,
}
