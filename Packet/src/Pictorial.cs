/*
 * Holds one player's pictorial: the owner, their profile data, the pictorial index and its
 * downloaded texture. Only the constructor taking a PictorialUrlInfo sets ranking and frameId, and
 * it fixes the ban flag once, from info.IsBan at construction. The other constructors leave isBan
 * false.
 */
using UnityEngine;

public class Pictorial
{
	public string accountId;
	public string accountName;
	public Gender gender;
	public int index;
	public string aUrl;
	public int ranking;
	public string frameId;
	public Texture2D texture;
	private bool isBan;

	public Pictorial(Texture2D texture)
	{
		this.texture = texture;
	}

	public Pictorial(PictorialUrlInfo info, Texture2D texture)
		: this(info.accountId, info.accountName, info.gender, info.index, info.aUrl, texture)
	{
		ranking = info.ranking;
		frameId = info.frameId;
		isBan = info.IsBan();
	}

	public Pictorial(string accountId, string accountName, Gender gender, int index, string aUrl, Texture2D texture)
	{
		this.accountId = accountId;
		this.accountName = accountName;
		this.gender = gender;
		this.index = index;
		this.aUrl = aUrl;
		this.texture = texture;
	}

	public bool IsBan()
	{
		return isBan;
	}
}
