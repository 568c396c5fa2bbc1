/*
 * Claims the rewards of a whole mission tab in one request. A returned mission map replaces
 * GameData's, and the granted rewards stay in the response.
 */
using System.Collections.Generic;

namespace Packet
{
	public class MissionRewardGetAll : Packet<MissionRewardGetAll.SendData, MissionRewardGetAll.ReceiveData>
	{
		public MissionRewardGetAll(CMissionDefinition.MissionTabType tab)
			: base(useBusyCursor: true, sendData: new SendData { tab = tab })
		{ }

		protected override void OnResponse(ReceiveData data)
		{
			if (data.missionInfo != null)
				GameData.MissionInfo = data.missionInfo;
		}

		public class SendData : SendDataBase
		{
			public CMissionDefinition.MissionTabType tab;
		}

		public class ReceiveData : ReceiveDataBase
		{
			public List<CReward> rewards;
			public CMission missionInfo;
		}
	}
}
