/*
 * Claims a brand-new-set event reward for an event id, applying and logging any returned rewards.
 */
using System.Collections.Generic;

namespace Packet {
	public class BrandNewSetEventRewardGet : Packet<BrandNewSetEventRewardGet.SendData, BrandNewSetEventRewardGet.ReceiveData> {
		public BrandNewSetEventRewardGet(string eventId) : base(false, new SendData() {
			eventId = eventId
		}, false, true) { }
		protected override void OnResponse (ReceiveData data) {
			// Rewards are applied and logged only when the list is non-empty, while the gem usage
			// info below is overwritten either way.
			if (data.rewards.IsNullOrEmpty() == false)
			{
				CReward.ApplyRewards(data.rewards, RewardFromType.Event);
				PhoneInterface.logProvider.LogEventRewardGet(sendData.eventId, -1, data.rewards);
			}
			
			GameData.Account.accmGemUsageInfo = data.accmGemUsageInfo;
		}

		public class SendData : SendDataBase {
			public string eventId;
		}
		public class ReceiveData : ReceiveDataBase {
			public List<CReward> rewards;
			public CAccmGemUsageInfo accmGemUsageInfo;
		}
	}
}
