/// <summary>
/// Pairs an integer distance with a float value named th.
/// </summary>
public class ConstDistAndTargetHeight
{
	public int dist;
	
	public float th;
}
