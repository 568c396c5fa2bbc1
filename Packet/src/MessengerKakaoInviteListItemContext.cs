/*
 * Shows a Kakao friend with an invite button; setting data refreshes name, photo, button and
 * invited mark. A tap only hands kakaoId, name and Index to OnClickInviteCallback; the row sends
 * nothing itself. Marking a friend invited is done by assigning a new DataPrototype made with the
 * copy constructor.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// A Kakao friend who doesn't play yet, with a button to send an invitation.
public class MessengerKakaoInviteListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public string kakaoId;
		public string name;
		public string photoUrl;
		public bool messageBlocked;
		public bool isDailyLimitExceeded;
		/// <summary>
		/// False from the five-argument constructor; only the copy constructor sets it.
		/// </summary>
		public bool invited;

		public DataPrototype(string kakaoId, string name, string photoUrl, bool messageBlocked, bool isDailyLimitExceeded)
		{
			this.kakaoId = kakaoId;
			this.name = name;
			this.photoUrl = photoUrl;
			this.messageBlocked = messageBlocked;
			this.isDailyLimitExceeded = isDailyLimitExceeded;
		}

		// the same friend once invited
		public DataPrototype(DataPrototype data)
			: this(data.kakaoId, data.name, data.photoUrl, data.messageBlocked, data.isDailyLimitExceeded)
		{
			this.invited = true;
		}
	}

	[SerializeField]
	Text _name;
	[SerializeField]
	SnsProfileImageLoader _profileImage;
	[SerializeField]
	Button _inviteBtn;
	[SerializeField]
	GameObject _invited;

	/// <summary>
	/// The row's position in its list, passed back on invite so the caller can find the row to
	/// update.
	/// </summary>
	public int Index;
	public Action<string, string, int> OnClickInviteCallback;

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
			_name.text = _data.name;
			_profileImage.InitWithUrl(_data.photoUrl, false);
			// Usable only when all three flags are false: a blocked, over-limit or already invited
			// friend can't be invited.
			_inviteBtn.interactable = !_data.messageBlocked && !_data.isDailyLimitExceeded && !_data.invited;
			_invited.SetActive(_data.invited);
		}
	}

	public void OnClickInvite()
	{
		if (OnClickInviteCallback != null)
		{
			OnClickInviteCallback(_data.kakaoId, _data.name, Index);
		}
	}
}
