/*
 * Buys from the lucky box shop, sending the given id as tId. The reply applies asset changes as a
 * purchase only when it lists any, always replaces the repurchase info, marks the returned slot
 * indices as got, and logs the purchase.
 */
using System.Collections.Generic;

namespace Packet
{
	public class LuckyBoxShopItemPurchase : Packet<LuckyBoxShopItemPurchase.SendData, LuckyBoxShopItemPurchase.ReceiveData>
	{
		public LuckyBoxShopItemPurchase(string tutorialId)
			: base(useBusyCursor: true, sendData: new SendData { tId = tutorialId })
		{ }

		protected override void OnResponse(ReceiveData data)
		{
			if (data.assetDeltaInfo != null && !data.assetDeltaInfo.deltaInfo.IsNullOrEmpty())
			{
				GameData.Account.ApplyAssetDeltaInfo(data.assetDeltaInfo, GetUseType.Purchase);
			}

			GameData.Account.luckyBoxRepurchaseInfo = data.luckyBoxRepurchaseInfo;

			if (data.getIdxs != null)
			{
				// The slots stay untouched when getIdxs is absent.
				GameData.Character.luckyBoxSlots.Value.MarkSlotGet(data.getIdxs);
			}

			PhoneInterface.logProvider.LogLuckyboxGet();
		}

		public class SendData : SendDataBase
		{
			public string tId;
		}

		public class ReceiveData : ReceiveDataBase
		{
			public List<CReward> newItems;
			public List<int> getIdxs;	// slots got so far
			public AssetDeltaInfo assetDeltaInfo;
			public LuckyBoxRepurchaseInfo luckyBoxRepurchaseInfo;
		}
	}
}
