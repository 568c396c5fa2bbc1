/*
 * Shows one owned material in a list row. Setting data looks up the material's definition, loads
 * its icon through the cached asset loader from the asset bundle, and writes its localized name
 * and a digit-grouped count. A tap opens the sale panel for that material.
 */
using UnityEngine;
using UnityEngine.UI;

// A material of the material bag: its icon, name and count; tapping opens its sale.
public class MaterialListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public string materialId;
		public int cnt;

		public DataPrototype(string materialId, int cnt)
		{
			this.materialId = materialId;
			this.cnt = cnt;
		}
	}

	[SerializeField]
	RawImage _icon;
	[SerializeField]
	Text _name;
	[SerializeField]
	Text _cnt;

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
		var proto = Def.costumeMaterialDefinition.materials[_data.materialId];
		_icon.texture = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, proto.icon);
		_name.text = ST.GetMaterialName(_data.materialId);
		_cnt.text = string.Format(ST.Get("format_digitGrouping"), _data.cnt);
	}

	public void OnClick()
	{
		// Copied to a local so the panel's init lambda keeps this tap's id even if data is
		// replaced before it runs.
		string materialId = _data.materialId;
		UI.Appear<MaterialSellPanel>(p => p.Init(materialId));
	}
}
