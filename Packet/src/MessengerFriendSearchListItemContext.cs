using UnityEngine;
using UnityEngine.UI;

// A player found by the messenger's friend search: a tap opens the chat; the add button follows the player.
public class MessengerFriendSearchListItemContext : MessengerFriendListItemContextBase
{
	[SerializeField]
	Button _addBtn;

	public MessengerPanel parent;

	void OnEnable()
	{
		// Rechecked each time the row is shown again, since friendship may have changed in the
		// meantime.
		if (friend != null)
		{
			_addBtn.interactable = !GameData.IsFriend(friend.id);
		}
	}

	public override void onClick()
	{
		parent.InitChatRoom(friend);
	}

	public void OnClickAddFriend()
	{
		var target = friend;
		new Packet.FriendFollowing(target.id).Send(r =>
		{
			// The row may show another player by the time the reply arrives. The button is only
			// disabled if it still shows the target.
			if (friend == target)
			{
				_addBtn.interactable = false;
			}
		});
	}
}
