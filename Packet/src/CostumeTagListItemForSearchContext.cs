using System;
using UnityEngine;
using UnityEngine.UI;

// A tag or dress code of the costume search options; a tap toggles it.
public class CostumeTagListItemForSearchContext : ListItemContext
{
	public class DataPrototype
	{
		public string tagText;
		public bool select;

		public DataPrototype(string tagText)
		{
			this.tagText = tagText;
		}
	}

	[SerializeField]
	Text _text;
	[SerializeField]
	GameObject _selected;

	public int index;
	public Action<int> onClickHandler;

	DataPrototype _data;
	public DataPrototype data
	{
		get
		{
			return _data;
		}
		set
		{
			_data = value;
			_text.text = ST.GetPartName(_data.tagText);
			// _selected follows select only when data is assigned, so reassign data after changing
			// select.
			_selected.SetActive(_data.select);
		}
	}

	public void OnClick()
	{
		// index tells the handler which row was tapped. The row never flips select itself.
		onClickHandler.CallIfNotNull(index);
	}
}
