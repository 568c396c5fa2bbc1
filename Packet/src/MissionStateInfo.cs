/*
 * Holds a mission's state, two progress counts and its reward list.
 */
using System.Collections.Generic;

public class MissionStateInfo
{
	public MissionState state;
	public int curVal;
	public int totVal;
	public List<CReward> rewards;
}
