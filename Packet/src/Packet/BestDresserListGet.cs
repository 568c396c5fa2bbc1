/*
 * Requests best-dresser entries for one stage identified by chapter index, NPC index and stage
 * number; OnResponse does not store the returned list.
 */
using System.Collections.Generic;

namespace Packet {
	public class BestDresserListGet : Packet<BestDresserListGet.SendData, BestDresserListGet.ReceiveData> {
		public BestDresserListGet(int chapterIdx, int npcIdx, int stageNum) : base(true, new SendData() {
			chapterIdx = chapterIdx, npcIdx = npcIdx, stageNum = stageNum
		}, false, true) { }
		protected override void OnResponse (ReceiveData data) {

		}

		public class SendData : SendDataBase {
			public int chapterIdx;
			public int npcIdx;
			public int stageNum;
		}
		public class ReceiveData : ReceiveDataBase {
			public List<CBestDresserInfo> infos;
		}
	}
}
