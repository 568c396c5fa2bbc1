/*
 * Data holds one ranked pictorial. Init shows its rank, picture, owner name and profile image, and
 * marks the row of the current account. OnClick passes the Data to OnClickHandler unless the
 * pictorial is banned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// A pictorial of an appraisal ranking: its rank, picture and owner; a tap zooms it.
public class PictorialSlotItemContext : ListItemContext
{
	public class Data
	{
		/// <summary>
		/// Shown as text; ranking, by contrast, goes only to the profile image loader.
		/// </summary>
		public int rank;
		public Texture2D texture;
		public string accountId;
		public string accountName;
		public string aUrl;
		public int ranking;
		public string frameId;
		public bool isBan;

		public Data(int rank, Texture2D texture, string accountId, string accountName, string aUrl, int ranking, string frameId, bool isBan)
		{
			this.rank = rank;
			this.texture = texture;
			this.accountId = accountId;
			this.accountName = accountName;
			this.aUrl = aUrl;
			this.ranking = ranking;
			this.frameId = frameId;
			this.isBan = isBan;
		}
	}

	[SerializeField]
	Text _rank;
	[SerializeField]
	RawImage _texture;
	[SerializeField]
	Text _name;
	[SerializeField]
	SnsProfileImageLoader _profileImage;
	[SerializeField]
	GameObject _ban;
	[SerializeField]
	GameObject _me;

	public Action<Data> OnClickHandler;

	private Data data;

	public void Init(Data data)
	{
		this.data = data;
		_rank.text = string.Format(ST.Get("format_rank"), data.rank);
		// A banned pictorial's texture is never shown, even when one was loaded.
		_texture.texture = data.isBan ? null : data.texture;
		_ban.SetActive(data.isBan);
		_name.text = data.accountName;
		_profileImage.InitWithUrl(data.aUrl, false, data.ranking, data.frameId);
		// Lit only when the owner is the logged-in account.
		_me.SetActive(data.accountId == GameData.Account.id);
	}

	public void OnClick()
	{
		// Taps on banned rows are ignored.
		if (!data.isBan)
		{
			OnClickHandler.CallIfNotNull(data);
		}
	}
}
