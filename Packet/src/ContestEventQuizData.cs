/*
 * A quiz contest's time, a per-gender string map, and users, each with a vote and a chJson string.
 */
using System;
using System.Collections.Generic;

public class ContestEventQuizData
{
	public class ContestUserInfo
	{
		public int vote;
		public string chJson;
	}

	public DateTime dt;
	public Dictionary<Gender, string> tcMap;
	public List<ContestUserInfo> users;
}
