/*
 * Refreshes the mission map without blocking input; GameData keeps its old map when the reply has
 * none.
 */
namespace Packet
{
	public class MissionUpdate : Packet<MissionUpdate.SendData, MissionUpdate.ReceiveData>
	{
		public MissionUpdate()
			: base(useBusyCursor: false, sendData: new SendData())
		{ }

		protected override void OnResponse(ReceiveData data)
		{
			if (data.missionInfo != null)
				GameData.MissionInfo = data.missionInfo;
		}

		public class SendData : SendDataBase
		{
		}

		public class ReceiveData : ReceiveDataBase
		{
			public CMission missionInfo;
		}
	}
}
