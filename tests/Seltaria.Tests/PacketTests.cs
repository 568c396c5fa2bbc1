using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Seltaria.Tests
{
	// The HTTP packet layer (Packet<,>, Session, HttpServer, ErrorHandler, LoginSequence) against the stand-in server.
	public class PacketTests
	{
		// each test starts with the definitions loaded and the packets routed, as LoginPanel has them before it logs in
		[Fact]
		public void SendAppliesOnResponseBeforeTheSuccessCallback()
		{
			Game.LoadDefinitions();
			CMission before = GameData.MissionInfo;
			Packet.MissionUpdate.ReceiveData got = null;
			bool appliedFirst = false;
			new Packet.MissionUpdate().Send(r =>
			{
				// By the time the success callback runs, MissionInfo has been replaced, and it
				// holds the response's own missionInfo.
				appliedFirst = GameData.MissionInfo != before && GameData.MissionInfo == r.missionInfo;
				got = r;
			});
			Assert.True(Game.RunUntil(() => got != null, 10));
			Assert.True(appliedFirst);
			Assert.IsType<Packet.MissionUpdate.SendData>(got.__sendData);
		}

		[Fact]
		public void ErrorReplyGoesToTheCallerThenToTheErrorHandler()
		{
			Game.LoadDefinitions();
			// The server never issued this session id, so the reward request comes back as
			// AuthorizeFail.
			Session.instance.sessionId = "expired";
			ErrorCode handled = ErrorCode.None;
			bool succeeded = false;
			new Packet.MissionRewardGet("daily_1").Send(r => succeeded = true, (ec, em) => { handled = ec; return true; });
			Assert.True(Game.RunUntil(() => handled != ErrorCode.None, 10));
			Assert.Equal(ErrorCode.AuthorizeFail, handled);
			// The handler returned true, which keeps the ErrorHandler out. This wait gives a
			// message box time to appear if it were going to.
			Game.RunUntil(() => false, 0.3f);
			Assert.Null(Game.Top<MessageBoxPanel>());

			ErrorCode passed = ErrorCode.None;
			// Returning false passes the error on to the ErrorHandler, which shows a message box.
			// The success callback never runs.
			new Packet.MissionRewardGet("daily_1").Send(r => succeeded = true, (ec, em) => { passed = ec; return false; });
			Assert.True(Game.RunUntil(() => Game.Top<MessageBoxPanel>() != null, 10));
			Assert.Equal(ErrorCode.AuthorizeFail, passed);
			Assert.False(succeeded);
		}

		[Fact]
		public void LoginSequenceLogsInAndSendsTheSessionAfterwards()
		{
			Game.LoadDefinitions();
			Packet.Login.ReceiveData login = null;
			new PacketSequence.LoginSequence(d => login = d, (ec, em) => false);
			Assert.True(Game.RunUntil(() => login != null, 10));
			Assert.True(Session.instance.isLoggedIn);
			Assert.Equal(PhoneInterface.authProvider.localUser.GetAccountId(), GameData.Account.id);
			Assert.Equal(login.sessionId, HttpServer.sessionId);

			// the server answers AuthorizeFail to any other session id, so this passes only with the login's id in X-Session
			bool done = false;
			new Packet.MissionUpdate().Send(r => done = true, (ec, em) => false);
			Assert.True(Game.RunUntil(() => done, 10));
		}

		// the server must answer every packet the client can send
		[Fact]
		public void EveryPacketHasAServerTemplate()
		{
			string folder = Path.Combine(AppContext.BaseDirectory, "data", "packets");
			// Only types whose direct base is Packet<,> are checked. A packet derived through
			// another class needs no template here.
			string[] missing = typeof(Packet.Login).Assembly.GetTypes()
				.Where(t => !t.IsAbstract && t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(Packet.Packet<,>))
				.Select(t => t.Name)
				.Where(name => !File.Exists(Path.Combine(folder, name + ".json")))
				.ToArray();
			Assert.Empty(missing);
		}
	}
}
