/*
 * Fetches the list of blocked friends; nothing is stored here, so callers read blockList from the
 * response or the success callback.
 */
using System.Collections.Generic;

namespace Packet
{
	public class MessengerBlockListGet : Packet<MessengerBlockListGet.SendData, MessengerBlockListGet.ReceiveData>
	{
		public MessengerBlockListGet()
			: base(useBusyCursor: true, sendData: new SendData())
		{ }

		protected override void OnResponse(ReceiveData data)
		{
		}

		public class SendData : SendDataBase
		{
		}

		public class ReceiveData : ReceiveDataBase
		{
			public List<CFriend> blockList;
		}
	}
}
