/// <summary>
/// Five grades in order from bronze, which is zero, to diamond.
/// </summary>
public enum GradeNormal
{
	bronze,
	silver,
	gold,
	platinum,
	diamond,
}
