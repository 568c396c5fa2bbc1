/// <summary>
/// Four states a mission can be in; MissionStateInfo carries one of them.
/// </summary>
public enum MissionState
{
	NotReceivable,
	Receivable,
	Achieved,
	Completed,
}
