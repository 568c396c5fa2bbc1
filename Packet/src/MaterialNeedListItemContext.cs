/*
 * Shows one material something needs. Setting data reads how many the player holds from GameData
 * and shows "have/need", coloured to tell enough from too few. A tap opens the acquisition dialog
 * for that material and needed count.
 */
using UnityEngine;
using UnityEngine.UI;

// A material a making needs: its icon, and how many the player has of how many needed; tapping shows where to get it.
public class MaterialNeedListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public string materialId;
		public int needCnt;

		public DataPrototype(string materialId, int needCnt)
		{
			this.materialId = materialId;
			this.needCnt = needCnt;
		}
	}

	[SerializeField]
	RawImage _icon;
	[SerializeField]
	Text _name;
	[SerializeField]
	Text _cnt;
	[SerializeField]
	Color _enoughColor = Color.white;
	[SerializeField]
	Color _lackColor = Color.red;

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
		int haveCnt = GameData.Materials.GetCnt(_data.materialId);
		_icon.texture = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, proto.icon);
		_name.text = ST.GetMaterialName(_data.materialId);
		// With 3 held and 5 needed the text reads "3/5" in _lackColor; with 5 or more held it uses
		// _enoughColor.
		_cnt.text = string.Format("{0}/{1}", haveCnt, _data.needCnt);
		_cnt.color = haveCnt >= _data.needCnt ? _enoughColor : _lackColor;
	}

	public void OnClick()
	{
		// The data is captured in a local so the dialog gets this tap's values even if the row is
		// rebound first.
		var data = _data;
		UI.Appear<ItemAcquisitionPathDialog>(p => p.InitForMaterial(data.materialId, data.needCnt));
	}
}
