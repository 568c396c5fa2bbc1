/*
 * A costume list row: assigning data shows the costume icon and the selection mark, and a click
 * reports the row's index.
 */
using System;
using UnityEngine;

// A costume to pick while creating a character.
public class UserCreateListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public string costumeId;
		public bool isSelect;
	}

	[SerializeField]
	UIItemIconBase _icon;
	[SerializeField]
	GameObject _selected;

	public int index;
	public Action<int> OnClickHandler;

	DataPrototype _data;
	public DataPrototype data
	{
		get
		{
			return _data;
		}
		set
		{
			// value must not be null, because the icon and mark are set from its fields straight
			// away.
			_data = value;
			_icon.Set(_data.costumeId);
			_selected.SetActive(_data.isSelect);
		}
	}

	public void OnClick()
	{
		OnClickHandler.CallIfNotNull(index);
	}
}
