/*
 * A category tab row: setting data redraws the localized part name, the icons, and the selected,
 * has-selected-costume and new marks. A click reports the row's index with false.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// A costume category tab of the dress-room panels.
public class CategoryListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public string category;
		public bool hasSelectedCostume;
		public bool isSelect;
		public Gender gender;
		public bool needNewMark;

		/// <summary>
		/// needNewMark is false unless given.
		/// </summary>
		public DataPrototype(string category, bool hasSelectedCostume, bool isSelect, Gender gender, bool needNewMark = false)
		{
			this.category = category;
			this.hasSelectedCostume = hasSelectedCostume;
			this.isSelect = isSelect;
			this.gender = gender;
			this.needNewMark = needNewMark;
		}
	}

	[SerializeField]
	Text _name;
	[SerializeField]
	Transform _icons;
	[SerializeField]
	GameObject _selected;
	[SerializeField]
	GameObject _hasSelectedMark;
	[SerializeField]
	GameObject _newMark;

	public int index;
	public Action<int, bool> OnClickHandler;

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
		_name.text = ST.GetPartName(_data.category);
		// Icons are chosen by child name: a child named as the category or as category_gender
		// stays on, e.g. top and top_w for category top and gender w; every other child goes off.
		string genderIcon = _data.category + "_" + _data.gender;
		for (int i = 0; i < _icons.childCount; ++i)
		{
			var child = _icons.GetChild(i);
			child.gameObject.SetActive(child.name == _data.category || child.name == genderIcon);
		}
		_selected.SetActive(_data.isSelect);
		_hasSelectedMark.SetActive(_data.hasSelectedCostume);
		_newMark.SetActive(_data.needNewMark);
	}

	public void OnClick()
	{
		// This click always passes false as the second argument.
		OnClickHandler.CallIfNotNull(index, false);
	}
}
