using System;

namespace PacketSequence
{
	// Logs in with the auth provider's identity, opens the session, fetches the friend lists, then calls back.
	public class LoginSequence
	{
		public LoginSequence(Action<Packet.Login.ReceiveData> onSuccess, Func<ErrorCode, string, bool> onError)
		{
			AuthProvider auth = PhoneInterface.authProvider;
			// The login data, not the follow list, goes to onSuccess. A failure in either request
			// reaches the same onError.
			new Packet.Login(auth.localUser.GetAccountId(), auth.authToken, auth.timestamp).Send(loginData =>
			{
				Session session = MonoSingleton<Session>.instance;
				session.sessionId = loginData.sessionId;
				session.isLoggedIn = true;
				GameData.GameSettings.ApplyTermsIfForced();
				NotiQueue.Instance.Init();

				new Packet.FollowListGet().Send(followData => onSuccess.CallIfNotNull(loginData), onError);
			}, onError);
		}
	}
}
