/*
 * Logs out with input blocked; the reply clears the session's logged-in flag and its session id.
 */
namespace Packet
{
	public class Logout : Packet<Logout.SendData, Logout.ReceiveData>
	{
		public Logout() : base(false, new SendData(), false, true)
		{
		}

		protected override void OnResponse(ReceiveData data)
		{
			Session session = MonoSingleton<Session>.instance;
			session.isLoggedIn = false;
			session.sessionId = null;
		}

		public class SendData : SendDataBase
		{
		}

		public class ReceiveData : ReceiveDataBase
		{
		}
	}
}
