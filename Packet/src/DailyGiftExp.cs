/*
 * A struct of daily gift progress: its values, expiry, reward count and rewards.
 */
using System;
using System.Collections.Generic;

public struct DailyGiftExp
{
	public int value;
	public int prevValue;
	public DateTime expire;
	public int getRewardCnt;
	public List<CReward> rewards;
}
