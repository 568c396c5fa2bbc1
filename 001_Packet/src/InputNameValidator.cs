public static class InputNameValidator
{
	// letters (Latin, Hangul, Kana, CJK) and digits only
	public static bool IsAllowedString(string text)
	{
		if (string.IsNullOrEmpty(text))
			return false;
		foreach (char c in text)
		{
			if (!char.IsLetterOrDigit(c))
				return false;
		}
		return true;
	}
}
