/*
 * Asks for a lucky box slot refresh and replaces the character's slots with the reply's, even when
 * the reply has none. Asset changes apply as a purchase only when listed. The repurchase infos and
 * the free-refresh use info are replaced only when the reply sends them.
 */
using System.Collections.Generic;

namespace Packet
{
	public class LuckyBoxSlotUpdate : Packet<LuckyBoxSlotUpdate.SendData, LuckyBoxSlotUpdate.ReceiveData>
	{
		// force: refresh slots that have not expired (a paid or free refresh)
		public LuckyBoxSlotUpdate(bool force)
			: base(useBusyCursor: true, sendData: new SendData { force = force })
		{ }

		protected override void OnResponse(ReceiveData data)
		{
			GameData.Character.luckyBoxSlots = data.luckyBoxSlots;

			if (data.assetDeltaInfo != null && !data.assetDeltaInfo.deltaInfo.IsNullOrEmpty())
			{
				GameData.Account.ApplyAssetDeltaInfo(data.assetDeltaInfo, GetUseType.Purchase);
			}

			if (data.repurchaseInfos != null)
			{
				GameData.Account.repurchaseInfos = data.repurchaseInfos;
			}

			if (data.luckyBoxFreeRefreshUseInfo.HasValue)
			{
				GameData.Account.luckyBoxFreeRefreshUseInfo = data.luckyBoxFreeRefreshUseInfo.Value;
			}
		}

		public class SendData : SendDataBase
		{
			public bool force;
		}

		public class ReceiveData : ReceiveDataBase
		{
			public LuckyBoxSlots luckyBoxSlots;
			public AssetDeltaInfo assetDeltaInfo;
			public Dictionary<string, DailyInitValue> repurchaseInfos;
			/// <summary>
			/// Nullable so an absent value can be told apart from a default one.
			/// </summary>
			public DailyInitValue? luckyBoxFreeRefreshUseInfo;
		}
	}
}
