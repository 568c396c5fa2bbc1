/*
 * Claims the monthly VIP reward with an empty request. The reply's membership info replaces the
 * account's, its rewards are applied as monthly VIP rewards, and the claim is logged with them.
 */
using System.Collections.Generic;

namespace Packet
{
	public class MembershipRewardGet : Packet<MembershipRewardGet.SendData, MembershipRewardGet.ReceiveData>
	{
		public MembershipRewardGet()
			: base(useBusyCursor: true, sendData: new SendData())
		{ }

		protected override void OnResponse(ReceiveData data)
		{
			GameData.Account.mVipInfo = data.mVipInfo;

			// the caller only animates them (as already added)
			CReward.ApplyRewards(data.rewards, RewardFromType.MonthlyVip);

			PhoneInterface.logProvider.LogMonthlyRewardGet(data.rewards);
		}

		public class SendData : SendDataBase
		{
		}

		public class ReceiveData : ReceiveDataBase
		{
			public MonthlyVipInfo mVipInfo;
			public List<CReward> rewards;
		}
	}
}
