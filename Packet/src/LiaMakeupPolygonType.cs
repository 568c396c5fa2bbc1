/// <summary>
/// Member names are lower case and are kept exactly as written.
/// </summary>
public enum LiaMakeupPolygonType
{
	line,
	area,
}
