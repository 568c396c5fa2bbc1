/*
 * Setting data redraws the row. The palette texture comes from LiaPaletteManager by name, the name
 * is localized, and the new mark shows when the color name is in the character's newDyeIds. A tap
 * on a locked row does nothing. Otherwise the index goes to OnUnSelectHandler or OnClickHandler,
 * chosen by whether the row is already selected.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// A dye color of the bag's dye mode: its palette, name and lock; tapping the selected one cancels it.
public class DyeListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public string colorName;
		public DyePalettePrototype paletteInfo;
		public DyeType dyeType;
		public bool isLocked;
		public bool isSelected;
	}

	[SerializeField]
	RawImage _palette;
	[SerializeField]
	Text _name;
	[SerializeField]
	GameObject _selected;
	[SerializeField]
	GameObject _lock;
	[SerializeField]
	GameObject _newMark;

	public int index;
	public Action<int> OnClickHandler;
	public Action<int> OnUnSelectHandler;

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
			UpdateUI();
		}
	}

	void UpdateUI()
	{
		// An empty palette name leaves the image with no texture.
		_palette.texture = _data.paletteInfo.p.IsNullOrEmpty() ? null : Singleton<LiaPaletteManager>.instance.Get(_data.paletteInfo.p);
		_name.text = _data.colorName.IsNullOrEmpty() ? string.Empty : ST.Get(_data.colorName);
		_selected.SetActive(_data.isSelected);
		_lock.SetActive(_data.isLocked);
		// An empty color name never shows the new mark.
		_newMark.SetActive(!_data.colorName.IsNullOrEmpty() && GameData.Character.newDyeIds.Contains(_data.colorName));
	}

	public void OnClick()
	{
		if (_data.isLocked)
		{
			return;
		}
		if (_data.isSelected)
		{
			OnUnSelectHandler.CallIfNotNull(index);
		}
		else
		{
			OnClickHandler.CallIfNotNull(index);
		}
	}
}
