/*
 * Submits an audition result as its id, score and worn costume ids; the reply holds a rank, a
 * total count and a reward list, none of which OnResponse applies to local state.
 */
using System.Collections.Generic;

namespace Packet {
	public class AuditionClear : Packet<AuditionClear.SendData, AuditionClear.ReceiveData> {
		public AuditionClear(string adId, int score, List<string> costumeIds) : base(true, new SendData()
		{
			adId = adId,
			score = score,
			costumeIds = costumeIds
		}, false, true) { }
		protected override void OnResponse (ReceiveData data) {

		}

		public class SendData : SendDataBase {
			public string adId;
			public int score;
			public List<string> costumeIds;
		}

		public class ReceiveData : ReceiveDataBase {
			public long rank;
			public long totalCnt;
			public List<CReward> rewards;
		}
	}
}
