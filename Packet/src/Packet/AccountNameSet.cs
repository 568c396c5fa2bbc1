/*
 * Sends a new account name, and once the reply arrives, copies it into GameData.Account.name.
 */
namespace Packet {
	public class AccountNameSet : Packet<AccountNameSet.SendData, AccountNameSet.ReceiveData> {
		public AccountNameSet(string accountName) : base(true, new SendData() {
			accountName = accountName
		}, false, true) { }
		protected override void OnResponse (ReceiveData data) {
			// The reply has no fields, so the name comes from the sent data.
			GameData.Account.name = sendData.accountName;
		}

		public class SendData : SendDataBase {
			public string accountName;
		}
		public class ReceiveData : ReceiveDataBase {

		}
    }
}
