using UnityEngine;
using UnityEngine.UI;

// A family box reward and the rank that earns it.
public class FamilyBoxRewardInfoListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public FamilyBoxReward boxReward;

		public DataPrototype(FamilyBoxReward boxReward)
		{
			this.boxReward = boxReward;
		}
	}

	[SerializeField]
	Text _rank;
	[SerializeField]
	UIItemIconBase _icon;

	DataPrototype _data;
	public DataPrototype data
	{
		get
		{
			return _data;
		}
		set
		{
			// Setting data redraws the row at once, so the serialized fields must be wired before
			// the first assignment.
			_data = value;
			_rank.text = string.Format(ST.Get("format_rank"), _data.boxReward.rank);
			_icon.Set(_data.boxReward.reward, null, false, null);
		}
	}
}
