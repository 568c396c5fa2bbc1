/*
 * Enters an audition with the worn costumes, given both with and without beauty items, and on
 * reply counts today's entries in UserPrefs for analytics.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Packet {
	public class AuditionEnter : Packet<AuditionEnter.SendData, AuditionEnter.ReceiveData> {
		public AuditionEnter(string adId, List<string> costumes, List<string> costumeIdNotIncludeBeautyItems) : base(true, new SendData()
		{
			adId = adId,
			costumes = costumes,
			costumeIdNotIncludeBeautyItems = costumeIdNotIncludeBeautyItems
		}, false, true) { }
		protected override void OnResponse (ReceiveData data) {
			// Keyed by the local day of the month, e.g. adpc5 on the 5th; 0 means no entry has
			// been counted yet today.
			int adpc = UserPrefs.GetInt("adpc" + DateTime.Now.Day, 0);
			// On the day's first entry every day's key from 1 to 31 is removed, so only the
			// current day's count survives.
			if (adpc == 0)
			{
				// 다음달 첫날이면 키 삭제.
				for (int i = 1; i <= 31; i++)
				{
					UserPrefs.DeleteKey("adpc" + i);
				}
			}
			// E.g. the third entry on the 5th reads 2, reports 3 to analytics and stores 3.
			adpc++;
			PhoneInterface.analyzerProvider.Audition(GA.AuditionAction.Enter, adpc);
			UserPrefs.SetInt("adpc" + DateTime.Now.Day, adpc);
		}

		public class SendData : SendDataBase {
			public string adId;
			public List<string> costumes;
			public List<string> costumeIdNotIncludeBeautyItems;
		}

		public class ReceiveData : ReceiveDataBase {
			public List<List<string>> otherCostumesList;
		}
	}
}
