/*
 * Sends TCP server info to ask for contest room info; OnResponse leaves the reply's room info
 * unprocessed.
 */
namespace Packet {
	public class ContestGetRoomInfo : Packet<ContestGetRoomInfo.SendData, ContestGetRoomInfo.ReceiveData> {
		public ContestGetRoomInfo(TcpServerInfo tcpServerInfo) : base(false, new SendData() {
			tcpServerInfo = tcpServerInfo
		}, false, true) { }
		protected override void OnResponse (ReceiveData data) {
				
		}

		public class SendData : SendDataBase {
			public TcpServerInfo tcpServerInfo;
		}
		public class ReceiveData : ReceiveDataBase {
			public CRoomInfo ri;
		}
	}
}
