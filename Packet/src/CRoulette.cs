/*
 * Plain record of an account's roulette, with its grade, sender and expiry time.
 */
using UnityEngine;
using System;

public class CRoulette {
	public string id;
	public string accountId; // 소유자
	
	public string grade;
	public string fromAccountId;
	public DateTime expireAt;
}
