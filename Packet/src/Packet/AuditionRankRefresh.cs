/*
 * Fetches the current rank and total user count for an audition id and overwrites both fields of
 * GameData.Account.auditionInfo with them.
 */
using UnityEngine;

namespace Packet {
	public class AuditionRankRefresh : Packet<AuditionRankRefresh.SendData, AuditionRankRefresh.ReceiveData> {
		public AuditionRankRefresh(string adId) : base(true, new SendData() { adId = adId }, false, true) { }
		protected override void OnResponse (ReceiveData data) {
			GameData.Account.auditionInfo.adRank = data.rank;
			GameData.Account.auditionInfo.adTotalUserCnt = data.totalUserCnt;
		}

		public class SendData : SendDataBase {
			public string adId;
		}
		public class ReceiveData : ReceiveDataBase {
			public long rank;
			public long totalUserCnt;
		}
	}
}
