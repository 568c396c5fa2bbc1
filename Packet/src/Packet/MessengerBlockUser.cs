/*
 * Blocks the account with the given id in the messenger, blocking input while it waits; the reply
 * carries no data.
 */
namespace Packet
{
	public class MessengerBlockUser : Packet<MessengerBlockUser.SendData, MessengerBlockUser.ReceiveData>
	{
		public MessengerBlockUser(string accountId)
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
