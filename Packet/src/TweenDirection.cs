/// <summary>
/// Names the two ways a tween can run: appearing or disappearing.
/// </summary>
public enum TweenDirection
{
	Appear,
	Disappear,
}
