/*
 * Handles an incoming messenger message and drops it when the setting blocks non-friends and the
 * sender is not a friend.
 */
namespace Tcp
{
	public class SMessengerMsgReach : ServerPacket
	{
		public string sender;
		public CMessengerTalkElem talkElem;

		public SMessengerMsgReach()
		{
		}

		public override void OnReceive()
		{
			bool blockFriendMsg = GameData.GameSettings.BlockMsgWithoutFriend && !GameData.IsFriend(sender);

            if (!blockFriendMsg)
			{
				// Raises the sender's unread count before the new-message handler runs.
				MessengerManager.IncreaseNewMsgCntData(sender);
				MessengerManager.OnNewMsgReach(sender, talkElem);
			}
		}
	}
}
