/// <summary>
/// A lookup never yields null for a missing key, so callers can show the result directly.
/// </summary>
public class StringMap : Map<string>
{
	// the text for key, or the key itself when the table lacks it
	public string Get(string key)
	{
		string value;
		return TryGetValue(key, out value) ? value : key;
	}
}
