// (ContestPlayerIconPositionType)(1 - choice): choice 0 is LEFT, choice 1 is RIGHT
public enum ContestPlayerIconPositionType
{
	RIGHT,
	LEFT,
	/// <summary>
	/// COUNT is the number of positions, not a position.
	/// </summary>
	COUNT,
}
