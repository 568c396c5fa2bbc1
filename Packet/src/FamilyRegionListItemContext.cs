using System;
using UnityEngine;
using UnityEngine.UI;

// A region to pick for a family (index -1 is "all").
public class FamilyRegionListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public int regionIdx;
		public bool isSelect;
		public Action<int> onSelect;

		public DataPrototype(int regionIdx, bool isSelect, Action<int> onSelect)
		{
			this.regionIdx = regionIdx;
			this.isSelect = isSelect;
			this.onSelect = onSelect;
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
			// Index -1 shows the "all" label. Any other value indexes the region list directly, so
			// it must be within that list's range.
			_name.text = _data.regionIdx == -1 ? ST.Get("all") : Def.familyST.GetRegionsByBuildType()[_data.regionIdx];
			_selected.SetActive(_data.isSelect);
		}
	}

	public void OnClick()
	{
		// Passes back the region index, not the label, so "all" arrives as -1.
		_data.onSelect.CallIfNotNull(_data.regionIdx);
	}
}
