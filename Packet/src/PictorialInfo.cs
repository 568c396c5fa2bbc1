using System;

/// <summary>
/// The represented index, and the last appraisal time when there is one.
/// </summary>
public struct PictorialInfo
{
	public int representIdx;
	public DateTime? lastAppraise;
}
