// Result of a server request: 0 is success; the names double as string-table key postfixes.
public enum ErrorCode
{
	/// <summary>
	/// None must stay 0, the success value.
	/// </summary>
	None = 0,
	NetworkError = 1,
	AuthorizeFail = 2,
	RewardNotExist = 3,
	NotExistsRankingData = 4,
}
