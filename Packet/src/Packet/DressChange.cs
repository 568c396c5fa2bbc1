/*
 * Sends the character's new costume list and sets GameData.Character.costumes to that same list at
 * construction, before any reply; OnResponse does nothing.
 */
using System.Collections.Generic;

namespace Packet {
	public class DressChange : Packet<DressChange.SendData, DressChange.ReceiveData> {
		public DressChange(List<CostumeInfo> costumes) : base(true, new SendData(){ 
				costumes = costumes
		}, false, true) {
			GameData.Character.costumes = costumes;
        }
		protected override void OnResponse (ReceiveData data) { }

		public class SendData : SendDataBase {
			public List<CostumeInfo> costumes;
		}
		public class ReceiveData : ReceiveDataBase {

		}
	}
}
