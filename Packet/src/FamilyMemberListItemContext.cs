using System;
using UnityEngine;
using UnityEngine.UI;

// A family member: name, level, rank in the family and box contribution; tapping shows the member.
public class FamilyMemberListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public CFamilyMember member;
		public int contribution;
		public int index;

		public DataPrototype(CFamilyMember member, int contribution, int index)
		{
			this.member = member;
			this.contribution = contribution;
			this.index = index;
		}
	}

	[SerializeField]
	protected Text _name;
	[SerializeField]
	protected Text _lev;
	[SerializeField]
	protected Text _contribution;
	[SerializeField]
	protected GameObject[] _authMarks;	// by CFamily.FamilyAuthType
	[SerializeField]
	protected GameObject _me;

	public Action<CFamilyMember> OnClickHandler;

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

	protected virtual void UpdateUI()
	{
		var member = _data.member;
		_name.text = member.name;
		_lev.text = string.Format(ST.Get("format_level"), member.lev);
		_contribution.text = ST.GetDigitGroupingNumber(_data.contribution);
		for (int i = 0; i < _authMarks.Length; ++i)
		{
			// Exactly one mark shows, the one at index authType; an authType at or past the array
			// length shows none.
			_authMarks[i].SetActive(i == (int)member.authType);
		}
		// The me marker shows only on the player's own row.
		_me.SetActive(member.id == GameData.Account.id);
	}

	public void OnClick()
	{
		OnClickHandler.CallIfNotNull(_data.member);
	}
}
