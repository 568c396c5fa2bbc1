public class FakeAppsflyerProvider : AppsflyerProvider
{
}
