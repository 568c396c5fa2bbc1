/*
 * Requests the account's accumulated gem usage info with an empty SendData, and OnResponse
 * overwrites GameData.Account.accmGemUsageInfo with the reply's info.
 */
namespace Packet {
	public class AccmGemUsageUpdate : Packet<AccmGemUsageUpdate.SendData, AccmGemUsageUpdate.ReceiveData> {
		public AccmGemUsageUpdate() : base(true, new SendData(), false, true) { }
		protected override void OnResponse (ReceiveData data) {
			GameData.Account.accmGemUsageInfo = data.info;
		}

		public class SendData : SendDataBase {

		}
		public class ReceiveData : ReceiveDataBase {
			public CAccmGemUsageInfo info;
		}
	}
}
