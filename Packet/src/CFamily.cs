/*
 * A family with its name, region, symbol, member list and count, and the shared box. It also holds
 * each account's box additions and the reward get ids.
 */
using System;
using System.Collections.Generic;

public class CFamily
{
	public enum FamilyAuthType
	{
		member,
		elder,
		represent,
		/// <summary>
		/// representative is a second name for the same value as represent.
		/// </summary>
		representative = represent,
	}

	public class Member
	{
		public string aId;
	}

	public string _id;
	public string name;
	public bool p;
	public int regionIdx;
	public string selectedSymbolName;
	public int memberCnt;
	public List<Member> members = new List<Member>();
	public int box;
	public DateTime completeBoxDt;
	public Dictionary<string, int> boxAddMap = new Dictionary<string, int>();
	public List<string> rewardGetIds = new List<string>();

	// boxes the member has added to the family box
	public int GetAccRueBoxAddByAccountId(string accountId)
	{
		int cnt;
		// An account with no entry has added 0.
		return boxAddMap.TryGetValue(accountId, out cnt) ? cnt : 0;
	}
}
