/*
 * Dyes costumes: the request maps each key to the slots and palettes consumed, and the reply
 * returns the changed items and an optional asset delta.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// One dyed slot: its slot id and the palette name applied to it.
/// </summary>
public class DyeConsumeInfo
{
	public int slotId;
	public string paletteName;
}

namespace Packet {
	public class DressDye : Packet<DressDye.SendData, DressDye.ReceiveData> {
		public DressDye(Dictionary<string, List<DyeConsumeInfo>> dyeComsumes, bool isTutorial) : base(true, new SendData() { 
			dyeComsumes = dyeComsumes, isTutorial = isTutorial
		}, false, true) { }
		protected override void OnResponse (ReceiveData data) {
            // Logs one entry per dyed slot from the sent data, so a key with slots 0 and 2 gives
            // two log calls.
            foreach (var kvp in sendData.dyeComsumes)
            {
                foreach (var slotInfo in kvp.Value)
                {
                    PhoneInterface.logProvider.LogCostumeDye(kvp.Key, slotInfo.slotId, slotInfo.paletteName);
                }
            }
            // Each changed item replaces its local copy through GameData.Items.Replace, and the
            // asset delta is applied only when present.
            for (int i = 0; i < data.changedItems.Count; i++)
            {
                GameData.Items.Replace(data.changedItems[i]);
            }
            if (data.assetDeltaInfo != null)
                GameData.Account.ApplyAssetDeltaInfo(data.assetDeltaInfo, GetUseType.Dye);
		}

		public class SendData : SendDataBase {
			public Dictionary<string, List<DyeConsumeInfo>> dyeComsumes;
			public bool isTutorial;
		}
		public class ReceiveData : ReceiveDataBase {
            public List<CItem> changedItems;
			public AssetDeltaInfo assetDeltaInfo;
		}
	}
}
