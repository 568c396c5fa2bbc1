// Stands in for the Android AppsFlyer provider (the AppsFlyer service is not here): the fake provider, which sends nothing.
public class AndroidAppsflyerProvider : FakeAppsflyerProvider
{
}
