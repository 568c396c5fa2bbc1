/*
 * Shows one invite-count reward with its icon, a claimed marker and a claim button. Index selects
 * the rewardByKakaoInvite entry used for the invite count label, and OnClickGetReward reports it.
 * It must be set before data, because the data setter reads it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class KakaoInviteRewardListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public CReward reward;

		public bool alreadyBonusApplied;

		public RewardFromType? fromType;

		public bool alreadyGet;

		public bool canGetReward;

		public Transform rewardTransform;

		public DataPrototype(CReward reward, bool alreadyBonusApplied, RewardFromType? fromType, bool alreadyGet, bool canGetReward)
		{
			this.reward = reward;
			this.alreadyBonusApplied = alreadyBonusApplied;
			this.fromType = fromType;
			this.alreadyGet = alreadyGet;
			this.canGetReward = canGetReward;
		}

		/// <summary>
		/// Builds a copy for marking a row claimed: canGetReward is cleared whenever alreadyGet is
		/// true, so a row with canGetReward true becomes one with the claim button hidden.
		/// </summary>
		public DataPrototype(DataPrototype data, bool alreadyGet)
		{
			this.reward = data.reward;
			this.alreadyBonusApplied = data.alreadyBonusApplied;
			this.fromType = data.fromType;
			this.canGetReward = (data.canGetReward && !alreadyGet);
			this.alreadyGet = alreadyGet;
		}
	}

	[SerializeField]
	private UIItemIconBase _itemIconBase;

	[SerializeField]
	private GameObject _areaAlreadyGet;

	[SerializeField]
	private Button _btnGetReward;

	[SerializeField]
	private Text _textInviteCnt;

	private DataPrototype _data;

	public Action<int> OnClickGetRewardCallback;

	public DataPrototype data
	{
		get
		{
			return this._data;
		}
		set
		{
			this._data = value;
			this.UpdateUI();
		}
	}

	public int Index
	{
		get;
		set;
	}

	private void UpdateUI()
	{
		this._itemIconBase.Set(this._data.reward, null, this._data.alreadyBonusApplied, this._data.fromType);
		// Stores this row's transform back into the data object, so any holder of the same
		// DataPrototype can reach the row.
		this._data.rewardTransform = base.transform;
		// _areaAlreadyGet may be unassigned on some rows, so it is only toggled when it is
		// present.
		if (this._areaAlreadyGet != null)
		{
			this._areaAlreadyGet.SetActive(this._data.alreadyGet);
		}
		this._btnGetReward.gameObject.SetActive(this._data.canGetReward);
		this._textInviteCnt.text = string.Format(ST.Get("formatKakaoInviteCntReward", null), Def.rewardDefinition.rewardByKakaoInvite[this.Index].inviteCnt);
	}

	public void OnClickGetReward()
	{
		this.OnClickGetRewardCallback.CallIfNotNull(this.Index);
	}
}
