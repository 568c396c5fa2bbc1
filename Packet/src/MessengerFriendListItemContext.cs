using System;

// A friend of the messenger's friend lists: a tap opens the chat with the friend; the remove button unfollows.
public class MessengerFriendListItemContext : MessengerFriendListItemContextBase
{
	public MessengerPanel parent;
	public Action<CFriend> OnRemoveFriend;

	public override void onClick()
	{
		parent.InitChatRoom(friend);
	}

	public void OnClickRemove()
	{
		// Only hands the friend to the owner's callback. The row itself does not change.
		OnRemoveFriend.CallIfNotNull(friend);
	}
}
