/// <summary>
/// Four kinds, valued 0 to 3: U and V offset, then U and V tiling.
/// </summary>
public enum MaxCutsomAnimType
{
	u_offset,
	v_offset,
	u_tiling,
	v_tiling,
}
