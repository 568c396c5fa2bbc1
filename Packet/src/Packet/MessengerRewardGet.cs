namespace Packet
{
	public class MessengerRewardGet : Packet<MessengerRewardGet.SendData, MessengerRewardGet.ReceiveData>
	{
		/// <summary>
		/// rewardInfo must be non-null, because its ids are copied into the request here.
		/// </summary>
		public MessengerRewardGet(string messengerRewardId, CMessengerRewardInfo rewardInfo)
			: base(useBusyCursor: true, sendData: new SendData
			{
				messengerRewardId = messengerRewardId,
				allMailId = rewardInfo.allMailId,
				seltariaId = rewardInfo.seltariaId
			})
		{ }

		// a Seltaria gift granted here is consumed in the SDK, so that the next log-in does not offer it again
		protected override void OnResponse(ReceiveData data)
		{
			// __sendData is set by Packet before OnResponse runs, so the ids sent with the request
			// can be read back here.
			int seltariaId = ((SendData)data.__sendData).seltariaId;
			// A seltariaId of 0 or less means the reward has no Seltaria gift to consume.
			if (seltariaId > 0)
			{
				Seltaria.SeltariaSDK.Instance.ConsumeGift(seltariaId, () => CSeltariaGiftInventory.RefreshSeltariaGifts(), (errorCode, errorMsg, otherInfos) => AuthProvider.OnSDKFailure(errorCode, errorMsg, otherInfos));
			}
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
