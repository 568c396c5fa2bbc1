/*
 * Claims rewards for audition records by id; on reply it removes those records' rewards from local
 * audition info and advances a per-day claim counter in UserPrefs, reporting each step to
 * analytics.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Packet {
 public class AuditionRecordRewardGet : Packet<AuditionRecordRewardGet.SendData, AuditionRecordRewardGet.ReceiveData> {
     public AuditionRecordRewardGet(List<string> recordIds) : base(false, new SendData() { recordIds = recordIds }, false, true) { }
     protected override void OnResponse(ReceiveData data)
     {
		 GameData.Account.auditionInfo.RemoveRecordRewards(sendData.recordIds);
		 int adrc = UserPrefs.GetInt("adrc" + DateTime.Now.Day, 0);
		 // A zero count marks the day's first claim, which clears the keys for days 1 to 31 as
		 // AuditionEnter does.
		 if (adrc == 0)
		 {
			 // 다음달 첫날이면 키 삭제.
			 for (int i = 1; i <= 31; i++)
			 {
				 UserPrefs.DeleteKey("adrc" + i);
			 }
		 }
		 // One analytics event per claimed record: with 2 already stored and 3 ids, the events
		 // carry 3, 4 and 5, and 5 is saved.
		 for (int i = 0; i < sendData.recordIds.Count; ++i)
		 {
				adrc++;
				PhoneInterface.analyzerProvider.Audition(GA.AuditionAction.RewRecord, adrc);
		 }
		 UserPrefs.SetInt("adrc" + DateTime.Now.Day, adrc);
	 }

		public class SendData : SendDataBase
		{
			public List<string> recordIds;
		}

		public class ReceiveData : ReceiveDataBase
		{
			public List<CReward> rewards;
		}
 }
}
