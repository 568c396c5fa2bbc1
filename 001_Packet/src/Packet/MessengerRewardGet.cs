namespace Packet
{
	public class MessengerRewardGet : Packet<MessengerRewardGet.SendData, MessengerRewardGet.ReceiveData>
	{
		public MessengerRewardGet(string messengerRewardId, CMessengerRewardInfo rewardInfo)
			: base(useBusyCursor: true, sendData: new SendData
			{
				messengerRewardId = messengerRewardId,
				allMailId = rewardInfo.allMailId,
				seltariaId = rewardInfo.seltariaId
			})
		{ }

		protected override void OnResponse(ReceiveData data)
		{
		}

		public class SendData : SendDataBase
		{
			public string messengerRewardId;
			public string allMailId;
			public int seltariaId;
		}

		public class ReceiveData : ReceiveDataBase
		{
			public CReward reward;
		}
	}
}
