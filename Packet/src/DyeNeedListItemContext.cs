using System;
using UnityEngine;
using UnityEngine.UI;

// A dyeable palette slot of the costume being dyed: its current palette and size; tapping selects the slot.
public class DyeNeedListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public int slotId;
		public int pixelCnt;
		public string setDyePaletteName;
		public bool selected;
	}

	[SerializeField]
	RawImage _palette;
	[SerializeField]
	Text _slot;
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
			_data = value;
			UpdateUI();
		}
	}

	void UpdateUI()
	{
		// A slot with no palette set shows no texture.
		_palette.texture = _data.setDyePaletteName.IsNullOrEmpty() ? null : Singleton<LiaPaletteManager>.instance.Get(_data.setDyePaletteName);
		// slotId is 0-based but shown 1-based, so slot 0 reads "1".
		_slot.text = (_data.slotId + 1).ToString();
		_selected.SetActive(_data.selected);
	}

	public void OnClick()
	{
		OnClickHandler.CallIfNotNull(index);
	}
}
