using System;
using System.Collections.Generic;

/// <summary>
/// Copies of this struct share the same status list.
/// </summary>
public struct MonthlyVipInfo
{
	public DateTime startDtm;
	public List<bool> status; // day index => reward received
}
