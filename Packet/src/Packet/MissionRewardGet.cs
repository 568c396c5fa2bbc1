/*
 * Claims the reward of one mission by key. A mission map in the reply replaces GameData's, and the
 * granted rewards stay in the response.
 */
using System.Collections.Generic;

namespace Packet
{
	public class MissionRewardGet : Packet<MissionRewardGet.SendData, MissionRewardGet.ReceiveData>
	{
		public MissionRewardGet(string missionKey)
			: base(useBusyCursor: true, sendData: new SendData { missionKey = missionKey })
		{ }

		protected override void OnResponse(ReceiveData data)
		{
			if (data.missionInfo != null)
				GameData.MissionInfo = data.missionInfo;
		}

		public class SendData : SendDataBase
		{
			public string missionKey;
		}

		public class ReceiveData : ReceiveDataBase
		{
			public List<CReward> rewards;
			public CMission missionInfo;
		}
	}
}
