/*
 * A family panel tab row: setting data shows its label and selected marker, and a tap forwards to
 * the tab's onClick.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// A tab button of the family panel.
public class FamilyTabBtnItemContext : ListItemContext
{
	public class DataPrototype
	{
		public string name;
		public Action onClick;
		public bool isSelected;

		public DataPrototype(string name, Action onClick, bool isSelected)
		{
			this.name = name;
			this.onClick = onClick;
			this.isSelected = isSelected;
		}
	}

	[SerializeField]
	Text _name;
	[SerializeField]
	GameObject _selected;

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
			_name.text = _data.name;
			// The marker follows isSelected only when data is assigned, so changing the selection
			// needs data to be set again.
			_selected.SetActive(_data.isSelected);
		}
	}

	public void OnClick()
	{
		_data.onClick.CallIfNotNull();
	}
}
