using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Seltaria.Tests
{
	// Issue 7 / J54, J26: the real-time link against the stand-in server's TCP side.
	public class TcpTests : IDisposable
	{
		public void Dispose()
		{
			TcpServer.Disconnect();
			ContestGameData.OnChatRecvEvent = null;
		}

		[Fact]
		public void ConnectsIdentifiesAndAnswersThePing()
		{
			Game.LogIn();
			Game.Connect(new CCharacter { id = "character1" });
			int acks = Game.server.TcpReceived("CPingAck");
			Assert.True(Game.RunUntil(() => Game.server.TcpReceived("CPingAck") > acks, 10), "the server's SPing got a CPingAck");
		}

		[Fact]
		public void ALostLinkComesBackOnlyWhileLoggedIn()
		{
			Game.LogIn();
			Game.Connect(new CCharacter { id = "character1" });
			int identifies = Game.server.TcpReceived("CSelfIdentify");
			Game.server.TcpDrop();
			Assert.True(Game.RunUntil(() => Game.server.TcpReceived("CSelfIdentify") > identifies, 10), "identified again");

			Session.instance.isLoggedIn = false;
			Game.server.TcpDrop();
			Game.RunUntil(() => false, 4);
			Assert.Equal(identifies + 1, Game.server.TcpReceived("CSelfIdentify"));
		}

		[Fact]
		public void EachReplyReachesItsOwnRequestAndACancelledOneNone()
		{
			Game.LogIn();
			Game.Connect(new CCharacter { id = "character1" });
			var detail = new CContestDefinition.ContestScheduleDetailInnerPrototype { tasteCatch = "tc1" };
			Tcp.CGameRoomJoin.ReceiveData joined = null;
			Tcp.CGameRoomResume.ReceiveData resumed = null;
			bool leaveAnswered = false;

			new Tcp.CGameRoomJoin("room1", detail, new List<CostumeInfo>()).Send(r => joined = r);
			var leave = new Tcp.CGameRoomLeave();
			leave.Send(r => leaveAnswered = true);
			leave.CancelPacketProcess();
			new Tcp.CGameRoomResume().Send(r => resumed = r);

			Assert.True(Game.RunUntil(() => joined != null && resumed != null, 10), "both replies");
			Assert.False(leaveAnswered);
			Assert.NotNull(joined.gameRoom);
			Assert.Equal("tc1", joined.gameRoom.tasteCatchKey);
			Assert.Same(joined.gameRoom, ContestGameData.instance.GameRoom);
			Assert.True(ContestGameData.instance.IsPlaying);
			Assert.Equal(49, GameData.Account.energy.value);
			Assert.NotNull(resumed.roomState);
		}

		[Fact]
		public void PushesReachTheirHandlerOnTheMainThread()
		{
			Game.LogIn();
			Game.Connect(new CCharacter { id = "character1" });
			Thread handlerThread = null;
			string received = null;
			ContestGameData.OnChatRecvEvent = (accountId, msg) =>
			{
				handlerThread = Thread.CurrentThread;
				received = accountId + ": " + msg;
			};

			Game.server.TcpPush("SNoSuchPush", new JObject());
			Game.server.TcpPush("SContestChat", new JObject { ["accountId"] = "local:2", ["msg"] = "hello" });

			Assert.True(Game.RunUntil(() => received != null, 10), "SContestChat handled");
			Assert.Equal("local:2: hello", received);
			Assert.Same(Thread.CurrentThread, handlerThread);
		}

		[Fact]
		public void ConnectionDestroyEndsTheSessionExceptMaintenanceForAnAllowedAccount()
		{
			Game.LogIn();
			Game.Connect(new CCharacter { id = "character1" });
			Session.instance.GetConfig().maintenanceAllowedAccountIds.Add(PhoneInterface.authProvider.localUser.GetAccountId());

			Game.server.TcpPush("SConnectionDestroy", new JObject { ["type"] = "ServerMaintenance" });
			Game.server.TcpPush("SConnectionDestroy", new JObject { ["type"] = "DuplicateLogin" });

			Assert.True(Game.RunUntil(() => Game.Top<MessageBoxPanel>() != null, 10), "message box");
			Assert.False(Session.instance.isLoggedIn);
			Assert.Single(UI.GetAllPanelContextsInStack().OfType<MessageBoxPanel>());
			MessageBoxPanel box = Game.Top<MessageBoxPanel>();
			Assert.Equal(ST.Get("titleConnectionLostDuplicateLogin"), box.Title);
			box.OnClickButton0();
			Assert.True(Game.RunUntil(() => EngineLoop.quitRequested, 5), "Application.Quit");
		}
	}
}
