/// <summary>
/// Sorts bones into ordinary ones and breast bones.
/// </summary>
public enum BoneType
{
	Normal,
	Breast,
}
