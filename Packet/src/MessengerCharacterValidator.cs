using System.Text;

public static class MessengerCharacterValidator
{
	// drops what the chat font cannot draw: surrogate pairs (emoji) and control characters but new lines
	public static string GetProcessedText(string text)
	{
		// Null and empty strings are returned as they are.
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		StringBuilder sb = new StringBuilder(text.Length);
		foreach (char c in text)
		{
			// Both halves of a pair are surrogates, so a pair goes whole. '\r' and tabs are
			// dropped as well.
			if (char.IsSurrogate(c) || (char.IsControl(c) && c != '\n'))
			{
				continue;
			}
			sb.Append(c);
		}
		return sb.ToString();
	}
}
