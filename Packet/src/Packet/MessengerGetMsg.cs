/*
 * Fetches the messenger messages with one friend; the reply's msgs are not stored, so callers take
 * them from the response.
 */
using System.Collections.Generic;

namespace Packet
{
	public class MessengerGetMsg : Packet<MessengerGetMsg.SendData, MessengerGetMsg.ReceiveData>
	{
		public MessengerGetMsg(string friendId)
			: base(useBusyCursor: true, sendData: new SendData { friendId = friendId })
		{ }

		protected override void OnResponse(ReceiveData data)
		{
		}

		public class SendData : SendDataBase
		{
			public string friendId;
		}

		public class ReceiveData : ReceiveDataBase
		{
			public List<CMessengerTalkElem> msgs;
		}
	}
}
