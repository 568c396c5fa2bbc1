/*
 * Setting data draws the row from the package and the account state. A tap passes the step's
 * index, not the package, to onClickHandler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// A step of the level-up package: the level it needs and its rewards, with a button to receive them.
public class LevelupPkgRewardListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public LevelupPakagePrototype pkg;
		public int index;

		public DataPrototype(LevelupPakagePrototype pkg, int index)
		{
			this.pkg = pkg;
			this.index = index;
		}
	}

	[SerializeField]
	Text _lev;
	[SerializeField]
	UIItemIconBase[] _rewardIcons;
	[SerializeField]
	GameObject _alreadyGet;
	[SerializeField]
	Button _getBtn;

	public Action<int> onClickHandler;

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
			var rewards = _data.pkg.rewards;
			_lev.text = string.Format(ST.Get("format_level"), _data.pkg.level);
			for (int i = 0; i < _rewardIcons.Length; ++i)
			{
				// Extra icon slots are hidden. A null reward list hides every icon, and rewards
				// beyond the slot count are not shown.
				bool has = rewards != null && i < rewards.Count;
				_rewardIcons[i].gameObject.SetActive(has);
				if (has)
				{
					_rewardIcons[i].Set(rewards[i], null, false, RewardFromType.LevelupPkg);
				}
			}
			_alreadyGet.SetActive(GameData.Account.IsLevelupPkgRewardAlreadyGet(_data.index));
			// Both states are read only when data is set, so after receiving a reward, data has to
			// be set again to refresh the row.
			_getBtn.interactable = GameData.Account.IsLevelupPkgReceivable(_data.index);
		}
	}

	public void OnClickGet()
	{
		onClickHandler.CallIfNotNull(_data.index);
	}
}
