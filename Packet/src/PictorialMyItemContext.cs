/*
 * Data carries a slot's index, texture, ban flag and represent flag. Init turns these into which
 * child objects show, and OnClick hands the same Data to OnClickHandler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// A slot of the player's pictorial storage: the picture, or empty, banned, or the represented one; a tap opens the slot.
public class PictorialMyItemContext : ListItemContext
{
	public class Data
	{
		public int index;
		public bool ban;
		public Texture2D texture;
		public bool isRepresent;
		public string pictorialUrl;

		public Data()
		{
		}

		public Data(int index)
		{
			this.index = index;
		}

		public Data(int index, bool ban, Texture2D texture, bool isRepresent, string pictorialUrl)
		{
			this.index = index;
			this.ban = ban;
			this.texture = texture;
			this.isRepresent = isRepresent;
			this.pictorialUrl = pictorialUrl;
		}
	}

	[SerializeField]
	RawImage _texture;
	[SerializeField]
	GameObject _empty;
	[SerializeField]
	GameObject _ban;
	[SerializeField]
	GameObject _represent;
	[SerializeField]
	Text _index;

	public Action<Data> OnClickHandler;

	private Data data;

	public void Init(Data data)
	{
		this.data = data;
		_texture.texture = data.texture;
		_texture.gameObject.SetActive(data.texture != null);
		// A banned slot never shows the empty mark; the texture still shows whenever one is set,
		// banned or not.
		_empty.SetActive(data.texture == null && !data.ban);
		_ban.SetActive(data.ban);
		_represent.SetActive(data.isRepresent);
		// Shown one-based: index 0 reads "1".
		_index.text = (data.index + 1).ToString();
	}

	public void OnClick()
	{
		// Nothing happens when no handler is set.
		OnClickHandler.CallIfNotNull(data);
	}
}
