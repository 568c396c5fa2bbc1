/// <summary>
/// Kind of family boast: a pictorial or a contest outfit.
/// </summary>
public enum BoastType
{
	pictorial,
	contest,
}
