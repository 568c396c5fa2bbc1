using System;

public static class StringExtentions
{
	/// <summary>
	/// Being an extension, this can be called on a null string, and null counts as empty.
	/// </summary>
	public static bool IsNullOrEmpty(this string s)
	{
		return string.IsNullOrEmpty(s);
	}

	// StartsWith without the culture's rules
	public static bool CustomStartsWith(this string s, string prefix)
	{
		return s.StartsWith(prefix, StringComparison.Ordinal);
	}

	// string.Format with this string as the format
	public static string F(this string format, params object[] args)
	{
		return string.Format(format, args);
	}

	// the string with the character at index replaced
	public static string Replace(this string s, int index, char c)
	{
		char[] chars = s.ToCharArray();
		chars[index] = c;
		return new string(chars);
	}
}
