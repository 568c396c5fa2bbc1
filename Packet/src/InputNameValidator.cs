public static class InputNameValidator
{
	// the characters ngWordDefinition lets a name hold only
	public static bool IsAllowedString(string text)
	{
		// Null or empty fails here, before ngWordDefinition is asked.
		if (string.IsNullOrEmpty(text))
			return false;
		return !Def.ngWordDefinition.HasUnnameableCharacter(text);
	}
}
