using System;
using UnityEngine;

// A reward of the daily mission gift's weekly track; it plays its animation when the player's exp reaches it.
public class WeeklyRewardListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public CReward reward;
		public bool isReceived;
		public WeeklyRewardListItemContext ctx;	// the row showing it
	}

	[SerializeField]
	UIItemIconBase _icon;
	[SerializeField]
	GameObject _received;
	[SerializeField]
	Animation _getAnim;

	public Action onWeeklyRewardGetSound;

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
			// The back link lets the owner animate this row from its data; the last row bound to
			// that data overwrites it.
			_data.ctx = this;
			_icon.Set(_data.reward, null, false, RewardFromType.daily_mission);
			_received.SetActive(_data.isReceived);
		}
	}

	public void PlayWeeklyRewardAnim()
	{
		// Marking the data received keeps the mark when the row is bound again.
		_data.isReceived = true;
		_received.SetActive(true);
		_getAnim.Play();
		onWeeklyRewardGetSound.CallIfNotNull();
	}
}
