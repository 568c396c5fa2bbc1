using UnityEngine;
using UnityEngine.UI;

// A stat of a costume's info: its name, value and a bar against the category's maximum.
public class CostumeStatListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public CostumeStatPrototype statInfo;
		public CategoryPrototype category;
		public bool isBlack;	// drawn in black (the rows past the fourth)
	}

	[SerializeField]
	Text _name;
	[SerializeField]
	Text _val;
	[SerializeField]
	Image _bar;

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
			_name.text = ST.Get(_data.statInfo.stat.ToString());
			_val.text = _data.statInfo.val.ToString();
			// Fill is val over the category's maximum, clamped to 0..1. For example, 30 of 120
			// gives 0.25. A maximum of 0 or less gives an empty bar rather than a division by
			// zero.
			_bar.fillAmount = _data.category.maxStat > 0 ? Mathf.Clamp01((float)_data.statInfo.val / _data.category.maxStat) : 0f;
			Color color = _data.isBlack ? Color.black : Color.white;
			_name.color = color;
			_val.color = color;
		}
	}
}
