/*
 * Sends a message to a friend without blocking input, since useBusyCursor is false; the reply
 * carries no data.
 */
namespace Packet
{
	public class MessengerSendMsg : Packet<MessengerSendMsg.SendData, MessengerSendMsg.ReceiveData>
	{
		public MessengerSendMsg(string friendId, string msg)
			: base(useBusyCursor: false, sendData: new SendData { friendId = friendId, msg = msg })
		{ }

		protected override void OnResponse(ReceiveData data)
		{
		}

		public class SendData : SendDataBase
		{
			public string friendId;
			public string msg;
		}

		public class ReceiveData : ReceiveDataBase
		{
		}
	}
}
