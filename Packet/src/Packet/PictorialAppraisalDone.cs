using System.Collections.Generic;

namespace Packet
{
	public class PictorialAppraisalDone : Packet<PictorialAppraisalDone.SendData, PictorialAppraisalDone.ReceiveData>
	{
		// infos: the pictorials from first to last place; isFriend: per pictorial, whether its owner is the player's friend
		public PictorialAppraisalDone(List<PictorialBaseInfo> infos, List<bool> isFriend, bool forTutorial)
			: base(association: false, sendData: new SendData { infos = infos, isFriend = isFriend, forTutorial = forTutorial }, encrypt: false)
		{ }

		protected override void OnResponse(ReceiveData data)
		{
			// Energy is kept as it is when the reply has none. The local update runs before the
			// server's lastUpdate and value replace the fields.
			if (data.energy != null)
			{
				GameData.Account.energy.UpdateValueLastUpdateTime();
				GameData.Account.energy.lastUpdate = data.energy.lastUpdate;
				GameData.Account.energy.value = data.energy.value;
			}
		}

		public class SendData : SendDataBase
		{
			public List<PictorialBaseInfo> infos;
			public List<bool> isFriend;
			public bool forTutorial;
		}

		public class ReceiveData : ReceiveDataBase
		{
			public List<CReward> rewards;
			public TimeBaseIncreaser energy;	// after the appraisal's cost
		}
	}
}
