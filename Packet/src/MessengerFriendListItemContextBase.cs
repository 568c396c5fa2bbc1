using UnityEngine;
using UnityEngine.UI;

// A friend row of the messenger and friend pickers: the friend's picture, name and level; a tap does what the subclass says.
public abstract class MessengerFriendListItemContextBase : ListItemContext
{
	[SerializeField]
	protected Text _name;
	[SerializeField]
	protected Text _lev;
	[SerializeField]
	protected SnsProfileImageLoader _profileImage;

	protected CFriend _friend;
	/// <summary>
	/// Setting friend redraws the row at once, so it must not be null.
	/// </summary>
	public CFriend friend
	{
		get
		{
			return _friend;
		}
		set
		{
			_friend = value;
			_name.text = _friend.name;
			// The level goes through the localized format_level string.
			_lev.text = string.Format(ST.Get("format_level"), _friend.GetLev());
			_profileImage.InitWithFriend(_friend);
		}
	}

	public abstract void onClick();
}
