using System;
using UnityEngine;
using UnityEngine.UI;

// A family of the recommended or searched list: its symbol, name, region, openness and members; tapping shows it.
public class FamilyListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public CFamily family;
		public Action<int> onClick;
		public int index;

		public DataPrototype(CFamily family, Action<int> onClick, int index)
		{
			this.family = family;
			this.onClick = onClick;
			this.index = index;
		}
	}

	[SerializeField]
	RawImage _symbol;
	[SerializeField]
	Text _name;
	[SerializeField]
	Text _region;
	[SerializeField]
	Text _type;
	[SerializeField]
	Text _memberCnt;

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
		var family = _data.family;
		_symbol.texture = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, family.selectedSymbolName + ".png", true);
		_name.text = family.name;
		// regionIdx must be a valid index into the list picked by build type; an index out of
		// range throws here.
		_region.text = Def.familyST.GetRegionsByBuildType()[family.regionIdx];
		_type.text = family.p ? ST.Get("public") : ST.Get("private");
		// Current members over the configured cap, e.g. 7 members with a cap of 20 shows "7/20".
		_memberCnt.text = string.Format("{0}/{1}", family.memberCnt, Def.familyDefinition.maxMemberCnt);
	}

	public void OnClick()
	{
		_data.onClick.CallIfNotNull(_data.index);
	}
}
