/*
 * Asks for audition play counts of the given character ids across the two audition ids adId_w and
 * adId_m, and replaces GameData.AuditionPlayCntMap with the reply's map as a whole rather than
 * merging into it.
 */
using System.Collections.Generic;

namespace Packet {
	public class AuditionPlayCntGet : Packet<AuditionPlayCntGet.SendData, AuditionPlayCntGet.ReceiveData> {
		public AuditionPlayCntGet(List<string> characterIds, string adId_w, string adId_m) : base(true, new SendData()
		{
			characterIds = characterIds,
			adId_w = adId_w,
			adId_m = adId_m
		}, false, true) { }
		protected override void OnResponse (ReceiveData data) {
			GameData.AuditionPlayCntMap = data.playCntMap;
		}

		public class SendData : SendDataBase {
			public List<string> characterIds;
			public string adId_w;
			public string adId_m;
		}

		public class ReceiveData : ReceiveDataBase {
			public Dictionary<string, int> playCntMap;
		}
	}
}
