/// <summary>
/// Spring-bone axis options as named values: None, y and z.
/// </summary>
public enum SpringBoneAxisRestriction
{
	None,
	y,
	z,
}
