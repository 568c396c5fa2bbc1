/// <summary>
/// The three results a collision pretest can give: NoIntersect, Intersect or AboveMaxY.
/// </summary>
public enum CollisionPretestResult
{
	NoIntersect,
	Intersect,
	AboveMaxY,
}
