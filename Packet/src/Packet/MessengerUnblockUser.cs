/*
 * Unblocks the account with the given id, blocking input while it waits; nothing changes locally,
 * as the reply has no data.
 */
namespace Packet
{
	public class MessengerUnblockUser : Packet<MessengerUnblockUser.SendData, MessengerUnblockUser.ReceiveData>
	{
		public MessengerUnblockUser(string accountId)
			: base(useBusyCursor: true, sendData: new SendData { accountId = accountId })
		{ }

		protected override void OnResponse(ReceiveData data)
		{
		}

		public class SendData : SendDataBase
		{
			public string accountId;
		}

		public class ReceiveData : ReceiveDataBase
		{
		}
	}
}
