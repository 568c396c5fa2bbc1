using UnityEngine;

// One dot of a page indicator; the dot of the current page is lit.
public class PageIndicatorListItemContext : ListItemContext
{
	[SerializeField]
	private GameObject _selectedObj;

	/// <summary>
	/// This must have _selectedObj assigned. Reading or writing select with it unset throws.
	/// </summary>
	public bool select
	{
		get { return this._selectedObj.activeSelf; }
		set { this._selectedObj.SetActive(value); }
	}
}
