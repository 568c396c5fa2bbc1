/// <summary>
/// Spring-bone collision options as named values: None, Body and Body_Preserved.
/// </summary>
public enum SpringBoneCollisionType
{
	None,
	Body,
	Body_Preserved,
}
