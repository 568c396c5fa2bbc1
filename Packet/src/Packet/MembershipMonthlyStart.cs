/*
 * Starts the monthly VIP membership with no request fields, blocking input. The reply's membership
 * info, with its start time and daily claim flags, replaces the account's before the join is
 * logged.
 */
using System.Collections.Generic;

namespace Packet
{
	public class MembershipMonthlyStart : Packet<MembershipMonthlyStart.SendData, MembershipMonthlyStart.ReceiveData>
	{
		public MembershipMonthlyStart()
			: base(useBusyCursor: true, sendData: new SendData())
		{ }

		protected override void OnResponse(ReceiveData data)
		{
			GameData.Account.mVipInfo = data.mVipInfo;

			PhoneInterface.logProvider.LogMonthlyVipJoin();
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
