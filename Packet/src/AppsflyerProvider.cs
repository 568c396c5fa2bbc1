/// <summary>
/// Subclasses choose what they report; purchases are the only event here.
/// </summary>
public abstract class AppsflyerProvider
{
	// AppsFlyer attribution of a purchase; the base sends nothing (FakeAppsflyerProvider keeps it so)
	public virtual void LogInAppPurchase(string iapId, float price, Currency currency, string os)
	{
	}
}
