/// <summary>
/// Stages of an enquete on the client, plus Testing.
/// </summary>
public enum EnqueteState
{
	WaitJoin,
	CanJoin,
	WaitResult,
	CanReceive,
	Testing,
}
