/*
 * A list row for one family symbol: setting data loads the symbol's image, and a tap passes the
 * symbol name and that texture to onSelect.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// A family symbol to pick.
public class FamilySymbolListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public string symbolName;
		public Action<string, Texture2D> onSelect;

		public DataPrototype(string symbolName, Action<string, Texture2D> onSelect)
		{
			this.symbolName = symbolName;
			this.onSelect = onSelect;
		}
	}

	[SerializeField]
	RawImage _symbol;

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
			// The texture is loaded synchronously by symbolName plus ".png". Assigning null data
			// throws here.
			_symbol.texture = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, _data.symbolName + ".png", true);
		}
	}

	public void OnClick()
	{
		_data.onSelect.CallIfNotNull(_data.symbolName, _symbol.texture as Texture2D);
	}
}
