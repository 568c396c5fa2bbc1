/// <summary>
/// Messenger view state; only Talk becomes the panel's Talk, others become Tab.
/// </summary>
public enum MessengerState
{
	Tab,
	Talk,
}
