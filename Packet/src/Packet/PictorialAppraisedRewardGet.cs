/*
 * Claims the rewards of the appraisals with the given ids. Each matching appraisal in the local
 * history then records this account in its rewardGetIds, and the set is created on first use.
 */
using System.Collections.Generic;

namespace Packet
{
	public class PictorialAppraisedRewardGet : Packet<PictorialAppraisedRewardGet.SendData, PictorialAppraisedRewardGet.ReceiveData>
	{
		public PictorialAppraisedRewardGet(List<string> ids)
			: base(association: false, sendData: new SendData { ids = ids }, encrypt: false)
		{ }

		protected override void OnResponse(ReceiveData data)
		{
			foreach (CPictorialAppraisal appraisal in GameData.PictorialAppraisedHistory)
			{
				if (sendData.ids.Contains(appraisal.id))
				{
					if (appraisal.rewardGetIds == null)
						appraisal.rewardGetIds = new HashSet<string>();
					// A HashSet, so recording the same account twice has no effect.
					appraisal.rewardGetIds.Add(GameData.Account.id);
				}
			}
		}

		public class SendData : SendDataBase
		{
			public List<string> ids;
		}

		public class ReceiveData : ReceiveDataBase
		{
			public List<CReward> rewards;
		}
	}
}
