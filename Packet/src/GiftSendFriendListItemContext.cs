/*
 * Passes this row's friend to OnClickHandler when the row is clicked.
 */
using System;

public class GiftSendFriendListItemContext : MessengerFriendListItemContextBase
{
	public Action<CFriend> OnClickHandler;

	public override void onClick()
	{
		this.OnClickHandler.CallIfNotNull(this.friend);
	}
}
