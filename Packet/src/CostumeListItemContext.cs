/*
 * Setting data stores it and calls the virtual SetUI, which subclasses override to draw more than
 * the icon.
 */
using UnityEngine;

// A costume icon of a list; tapping shows where to get it.
public class CostumeListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public string stockId;

		public DataPrototype(string stockId)
		{
			this.stockId = stockId;
		}
	}

	[SerializeField]
	protected UIItemIconBase _icon;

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
			SetUI();
		}
	}

	protected string stockId
	{
		get
		{
			return _data.stockId;
		}
	}

	protected virtual void SetUI()
	{
		_icon.Set(stockId);
	}

	public virtual void OnClick()
	{
		// The id is copied first, so the dialog gets the id held at tap time.
		string id = stockId;
		UI.Appear<ItemAcquisitionPathDialog>(d => d.Init(id, GA.PathIntoShop.ShopMain));
	}
}
