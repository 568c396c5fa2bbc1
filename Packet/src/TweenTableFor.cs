// What a tween table of CUIConsts (tweenTableUse) is for; its name is the key.
public enum TweenTableFor
{
	/// <summary>
	/// Member names must match the table names exactly, since a table's name is its key.
	/// </summary>
	FadeIn,
	FadeOut,
	OverShooting,
}
