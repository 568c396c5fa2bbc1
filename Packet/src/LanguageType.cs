/// <summary>
/// Supported language codes in order, with kr at zero and vi at five.
/// </summary>
public enum LanguageType
{
	kr,
	en,
	ja,
	th,
	zhtw,
	vi,
}
