/// <summary>
/// The dye kinds, with only costume, which keys ColorPrototype's palettes.
/// </summary>
public enum DyeType
{
	costume,
}
