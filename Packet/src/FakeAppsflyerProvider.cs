/// <summary>
/// Appsflyer provider subclass that overrides nothing and keeps all inherited behavior.
/// </summary>
public class FakeAppsflyerProvider : AppsflyerProvider
{
}
