/// <summary>
/// Spring-bone link options as named values: Local and CharacterSpace.
/// </summary>
public enum SpringBoneLinkMode
{
	Local,
	CharacterSpace,
}
