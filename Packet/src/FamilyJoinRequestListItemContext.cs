using System;
using UnityEngine;
using UnityEngine.UI;

// A player asking to join the family: accept or refuse, then the row leaves the list.
public class FamilyJoinRequestListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public CFriend member;
		public Action<string> onRemove;

		public DataPrototype(CFriend member, Action<string> onRemove)
		{
			this.member = member;
			this.onRemove = onRemove;
		}
	}

	[SerializeField]
	Text _name;
	[SerializeField]
	Text _lev;
	[SerializeField]
	SnsProfileImageLoader _profileImage;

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
			_name.text = _data.member.name;
			_lev.text = string.Format(ST.Get("format_level"), _data.member.GetLev());
			_profileImage.InitWithFriend(_data.member);
		}
	}

	public void OnClickAccept()
	{
		Answer(true);
	}

	public void OnClickRefuse()
	{
		Answer(false);
	}

	void Answer(bool accept)
	{
		// The data is captured before sending, so the reply removes the request that was answered
		// even if the row is rebound meanwhile.
		var data = _data;
		new Packet.FamilyJoinAccept(GameData.Account.fId, data.member.id, accept).Send(r =>
		{
			// The row is removed on the reply whether the request was accepted or refused.
			data.onRemove.CallIfNotNull(data.member.id);
		});
	}
}
