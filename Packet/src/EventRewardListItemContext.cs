using System;
using UnityEngine;
using UnityEngine.UI;

// A day's reward of a login event: received, receivable today (with its button), or to come.
public class EventRewardListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public CReward reward;
		public int day;
		/// <summary>
		/// day is 1-based for display. alreadyGet shows the received mark, and canGetReward shows
		/// the claim button.
		/// </summary>
		public bool alreadyBonusApplied;
		public RewardFromType? fromType;
		public bool alreadyGet;
		public bool canGetReward;
		public bool newMarkerEnable;

		public DataPrototype(CReward reward, int day, bool alreadyBonusApplied, RewardFromType? fromType, bool alreadyGet, bool canGetReward, bool newMarkerEnable)
		{
			this.reward = reward;
			this.day = day;
			this.alreadyBonusApplied = alreadyBonusApplied;
			this.fromType = fromType;
			this.alreadyGet = alreadyGet;
			this.canGetReward = canGetReward;
			this.newMarkerEnable = newMarkerEnable;
		}
	}

	[SerializeField]
	Text _day;
	[SerializeField]
	UIItemIconBase _icon;
	[SerializeField]
	GameObject _alreadyGet;
	[SerializeField]
	Button _getBtn;
	[SerializeField]
	GameObject _newCostumeObj;

	/// <summary>
	/// Set by the owner. The button does nothing while it is null.
	/// </summary>
	public Action onClickGetRewardHandler;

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
			var reward = _data.reward;
			_day.text = string.Format(ST.Get("formatEventRewardDay"), _data.day);
			_icon.Set(reward, null, _data.alreadyBonusApplied, _data.fromType);
			_alreadyGet.SetActive(_data.alreadyGet);
			_getBtn.gameObject.SetActive(_data.canGetReward);
			// The new-costume mark needs all three: the flag, a costume reward, and the player not
			// owning that costume yet.
			_newCostumeObj.SetActive(_data.newMarkerEnable && reward.type == RewardType.costume && !GameData.Items.HaveItemByItemId(reward.GetCostumeId()));
		}
	}

	public void OnClickGetReward()
	{
		onClickGetRewardHandler.CallIfNotNull();
	}
}
