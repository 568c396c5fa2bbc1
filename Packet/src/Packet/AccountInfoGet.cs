/*
 * Sends an account id and receives that account's avatar icon URL and pictorial URL info, while
 * OnResponse leaves all local state unchanged.
 */
namespace Packet {
	public class AccountInfoGet : Packet<AccountInfoGet.SendData, AccountInfoGet.ReceiveData> {
		public AccountInfoGet(string accountId) : base(false, new SendData() {
			accountId = accountId
		}, false, true) { }
		protected override void OnResponse (ReceiveData data) {	}

		public class SendData : SendDataBase {
			public string accountId;
		}
		public class ReceiveData : ReceiveDataBase {
			public string avatarIconUrl;
			public PictorialUrlInfo pictorialInfo;
		}
	}
}
