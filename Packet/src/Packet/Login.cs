/*
 * Logs in with the account id, auth token and timestamp, with association set, encryption off and
 * input blocked. On reply it replaces GameData's account and binds its getters. It then copies
 * each optional list or object only when the reply carries it, so a missing one keeps the value
 * already held; ranking and avatar url are always overwritten.
 */
using System.Collections.Generic;

namespace Packet
{
	public class Login : Packet<Login.SendData, Login.ReceiveData>
	{
		public Login(string accountId, string authToken, int timestamp) : base(true, new SendData
		{
			accountId = accountId,
			authToken = authToken,
			timestamp = timestamp
		}, false, true)
		{
		}

		protected override void OnResponse(ReceiveData data)
		{
			GameData.Account = data.account;
			GameData.Account.BindGetter();

			if (data.characters != null)
				GameData.MyCharacters = data.characters;

			// a new account's first tutorial (CharacterCreate) runs on its empty character list; CharacterSelect turns them on or off by gender
			if (GameData.MyCharacters.Count == 0)
				TutorialManager.Instance.enable = true;

			if (data.missionInfo != null)
				GameData.MissionInfo = data.missionInfo;

			if (data.remainMessengerRewards != null)
				GameData.RemainMessengerRewards.Set(data.remainMessengerRewards);

			if (data.userFrames != null)
				GameData.UserFrames = data.userFrames;

			if (data.kakaoSendQuota != null)
				GameData.KakaoSendQuota = data.kakaoSendQuota;

			// myRanking is -1 when the reply leaves it out.
			GameData.MyRanking = data.myRanking;
			GameData.avatarIconUrl = data.avatarIconUrl;

			// The user id is set on the log provider before the login event is logged.
			PhoneInterface.logProvider.SetUserId(data.account.id);
			PhoneInterface.logProvider.LogLogin(data.account);
		}

		public class SendData : SendDataBase
		{
			public string accountId;	// "<authType>:<id>"
			public string authToken;
			public int timestamp;
		}

		public class ReceiveData : ReceiveDataBase
		{
			public string sessionId;
			public CAccount account;
			public List<CCharacter> characters;
			public CMission missionInfo;
			public List<CRemainMessengerReward> remainMessengerRewards;
			public List<CUserFrame> userFrames;
			public CKakaoSendQuota kakaoSendQuota;
			public int myRanking = -1;
			public string avatarIconUrl;
		}
	}
}
