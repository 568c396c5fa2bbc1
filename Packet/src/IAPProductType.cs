/// <summary>
/// Kinds of in-app purchase products; gem is zero.
/// </summary>
public enum IAPProductType
{
	gem,
	monthly,
	levelup,
	hotdeal,
}
