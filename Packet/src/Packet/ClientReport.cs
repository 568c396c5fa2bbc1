/*
 * Sends a client log string together with the OS and application version, both read once when the
 * packet is built; the reply has no fields.
 */
namespace Packet {
    public class ClientReport : Packet<ClientReport.SendData, ClientReport.ReceiveData> {
 		public ClientReport(string logString) : base(false, new SendData() { 
                clientOS = PhoneInterface.GetOS(),
                clientVersion = UnityEngine.Application.version,
				logString = logString
		}, false, true) { }
		protected override void OnResponse (ReceiveData data) {

		}

		public class SendData : SendDataBase {
            public string clientOS;
            public string clientVersion;
			public string logString;
		}
		public class ReceiveData : ReceiveDataBase {

		}
 	}
}
