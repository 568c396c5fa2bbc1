/*
 * Uploads an avatar icon passed as a string of encoded JPG data; the reply has no fields and
 * OnResponse does nothing.
 */
namespace Packet {
	public class AvatarIconSend : Packet<AvatarIconSend.SendData, AvatarIconSend.ReceiveData> {
 		public AvatarIconSend(string encodedJPG) : base(false, new SendData() { 
				encodedJPG = encodedJPG 
		}, false, true) { }
		protected override void OnResponse (ReceiveData data) {

		}

		public class SendData : SendDataBase {
			public string encodedJPG;
		}
		public class ReceiveData : ReceiveDataBase {

		}
 	}
}
