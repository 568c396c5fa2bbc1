/*
 * Resets one character's play count for an audition; OnResponse only applies the returned asset
 * changes, tagged AuditionCntRefresh, and leaves GameData.AuditionPlayCntMap untouched.
 */
namespace Packet {
	public class AuditionPlayCntReset: Packet<AuditionPlayCntReset.SendData, AuditionPlayCntReset.ReceiveData> {
		public AuditionPlayCntReset(string characterId, string adId) : base(true, new SendData()
		{
			characterId = characterId,
			adId = adId
		}, false, true) { }

		protected override void OnResponse (ReceiveData data) {
			GameData.Account.ApplyAssetDeltaInfo(data.assetDeltaInfo, GetUseType.AuditionCntRefresh);
		}

		public class SendData : SendDataBase {
			public string characterId;
			public string adId;
		}

		public class ReceiveData : ReceiveDataBase {
			public AssetDeltaInfo assetDeltaInfo;
		}
	}
}
