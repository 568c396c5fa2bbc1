/*
 * xUnit tests of the client's real-time TCP link against the test server in Game.server. Each test
 * logs in, connects a character, then sends requests, has the server push messages or drop the
 * link, and pumps the game loop with Game.RunUntil until a condition holds or a timeout passes.
 * The contest test chains ContestGameData's static events so that each push answers with the
 * acknowledgement that moves the room on. Dispose disconnects and clears those static handlers, so
 * no finished test's closures receive a later test's pushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Seltaria.Tests
{
	// the real-time link against the stand-in server's TCP side.
	public class TcpTests : IDisposable
	{
		public void Dispose()
		{
			TcpServer.Disconnect();
			// the handlers are static, so they outlive this instance unless they are set back to
			// null here.
			ContestGameData.OnChatRecvEvent = null;
			ContestGameData.OnStartContestLoadingEvent = null;
			ContestGameData.OnGameRoomShowFirstRoundInfoEvent = null;
			ContestGameData.OnNextRoundEvent = null;
			ContestGameData.OnStartDecisionMakingEvent = null;
			ContestGameData.OnDecisionMakingResultEvent = null;
			ContestGameData.OnEndStageEvent = null;
		}

		// the room waits roomWaitingSecs, fills up with bots and plays a knockout, moved on by CGameRoomLoadDone as
		// ContestFinalElectionPanel sends it; each round is won by the side with more votes (the player's among them),
		// and the end ranks the last winner first
		[Fact]
		public void AContestRunsRoundByRoundToTheRanksItsVotesGive()
		{
			Game.LogIn();
			Game.Connect(new CCharacter { id = "c1", name = "Alice", gender = Gender.w });
			ContestGameData.instance.LoadCurrentContestInfo(Util.SyncUtcNow);
			CContestDefinition definition = Def.contestDefinition;
			IContestProcessor contest = new NormalContestProcessor(null);
			string me = GameData.Account.id;
			// the knockout bracket as owner ids: the front two are the current pair, and each
			// winner goes to the back, e.g. A B C D → C D A → A C → C.
			var queue = new List<string>();
			var pushes = new List<string>();
			List<string> ranks = null;
			DateTime loadingDtm = DateTime.MinValue;
			// the stand-in server's clock, which stamps the room's times (the game's synced clock lags it by a reply's way back)
			Func<DateTime> serverNow = () => DateTime.UtcNow.Add(GameServer.Server.ahead);
			ContestGameData.OnStartContestLoadingEvent = room =>
			{
				loadingDtm = serverNow();
				queue.AddRange(room.players.Select(p => p.ownerId));
				contest.OnGameRoomLoadDone();
			};
			ContestGameData.OnGameRoomShowFirstRoundInfoEvent = () => contest.OnGameRoomLoadDone();
			ContestGameData.OnNextRoundEvent = npcChoices =>
			{
				pushes.Add("round");
				contest.OnGameRoomLoadDone();
			};
			ContestGameData.OnStartDecisionMakingEvent = endDtm =>
			{
				// the decision window ends between finalElectionDecisionMakingSecs − 1 and
				// finalElectionDecisionMakingSecs from now.
				Assert.InRange((endDtm - serverNow()).TotalSeconds, definition.finalElectionDecisionMakingSecs - 1, definition.finalElectionDecisionMakingSecs);
				// the player votes twice and only the second vote is expected to count; 0 stands
				// for queue[0] and 1 for queue[1].
				contest.OnDecisionMaking(queue[0] == me ? 0 : 1);
				contest.OnDecisionMaking(queue[1] == me ? 1 : 0);
			};
			ContestGameData.OnDecisionMakingResultEvent = (choices, next) =>
			{
				Assert.Equal(queue[1] == me ? 1 : 0, choices[me]);
				// queue[0] wins only with a strict majority of zeros, e.g. 3 of 5; a tie goes to
				// queue[1].
				int left = choices.Values.Count(c => c == 0);
				string winner = left > choices.Count - left ? queue[0] : queue[1];
				string loser = winner == queue[0] ? queue[1] : queue[0];
				queue.Add(winner);
				queue.RemoveRange(0, 2);
				// next is the coming pair, or for the final match the winner and then the loser.
				Assert.Equal(queue.Count > 1 ? queue.Take(2) : new[] { winner, loser }, next);
				// each step is acknowledged as ContestFinalElectionPanel would, otherwise the room
				// does not move on.
				contest.OnGameRoomLoadDone();
			};
			ContestGameData.OnEndStageEvent = (order, maxRanks) => ranks = order;
			Tcp.CGameRoomJoin.ReceiveData joined = null;
			var costumes = Def.costumeDefinition.initSelectDresses.Select(id => new CostumeInfo { di = id }).ToList();

			new Tcp.CGameRoomJoin("room1", ContestGameData.instance.Proto, costumes).Send(r => joined = r);
			Assert.True(Game.RunUntil(() => joined != null, 10), "joined");
			Assert.Equal(CContestGameRoom.State.Waiting, joined.gameRoom.state);
			Assert.Equal(new[] { me }, joined.gameRoom.players.Select(p => p.ownerId));
			// the acknowledgement after the join starts the waiting time that ends in the loading
			// push.
			contest.OnGameRoomLoadDone();
			// the failure message lists the round pushes seen so far, which shows how far the
			// contest got.
			Assert.True(Game.RunUntil(() => ranks != null, 60), "no end of the stage after " + string.Join(", ", pushes));

			Assert.True(loadingDtm >= joined.gameRoom.createdDtm.AddSeconds(definition.roomWaitingSecs), "loaded before the waiting time");
			// one next-round push for each match of a finalUserCnt-player knockout.
			Assert.Equal(definition.finalUserCnt - 1, pushes.Count);
			// the last winner is the only id left in the queue.
			Assert.Equal(queue[0], ranks[0]);
			Assert.Equal(definition.finalUserCnt, ranks.Distinct().Count());
			Assert.Contains(me, ranks);
		}

		[Fact]
		public void ConnectsIdentifiesAndAnswersThePing()
		{
			Game.LogIn();
			Game.Connect(new CCharacter { id = "character1" });
			// only acks counted after the connect prove a fresh ping was answered.
			int acks = Game.server.TcpReceived("CPingAck");
			Assert.True(Game.RunUntil(() => Game.server.TcpReceived("CPingAck") > acks, 10), "the server's SPing got a CPingAck");
		}

		[Fact]
		public void ALostLinkComesBackOnlyWhileLoggedIn()
		{
			Game.LogIn();
			Game.Connect(new CCharacter { id = "character1" });
			int identifies = Game.server.TcpReceived("CSelfIdentify");
			// while logged in, a dropped link reconnects and identifies itself again.
			Game.server.TcpDrop();
			Assert.True(Game.RunUntil(() => Game.server.TcpReceived("CSelfIdentify") > identifies, 10), "identified again");

			// logged out, the next drop must not reconnect.
			Session.instance.isLoggedIn = false;
			Game.server.TcpDrop();
			// this condition never holds, so the loop simply runs for 4 seconds, enough for a
			// reconnect to show up.
			Game.RunUntil(() => false, 4);
			Assert.Equal(identifies + 1, Game.server.TcpReceived("CSelfIdentify"));
			// a request with the link down gets its error
			ErrorCode failed = ErrorCode.None;
			// returning true from the error callback marks the error as handled.
			new Tcp.CGameRoomResume().Send(null, (ec, em) => { failed = ec; return true; });
			Assert.True(Game.RunUntil(() => failed == ErrorCode.NetworkError, 5), "no error for the unsent request");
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
			// cancelled after sending, the leave request's reply must not reach its callback.
			leave.CancelPacketProcess();
			// sent last, its reply must still reach its own callback and not the join's.
			new Tcp.CGameRoomResume().Send(r => resumed = r);

			Assert.True(Game.RunUntil(() => joined != null && resumed != null, 10), "both replies");
			Assert.False(leaveAnswered);
			Assert.NotNull(joined.gameRoom);
			Assert.Equal("tc1", joined.gameRoom.tasteCatchKey);
			// the join reply also fills the shared contest and account data.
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

			// an unknown push name comes first, so the chat below shows the link keeps reading
			// after it.
			Game.server.TcpPush("SNoSuchPush", new JObject());
			Game.server.TcpPush("SContestChat", new JObject { ["accountId"] = "local:2", ["msg"] = "hello" });

			Assert.True(Game.RunUntil(() => received != null, 10), "SContestChat handled");
			Assert.Equal("local:2: hello", received);
			// the handler runs on the thread that pumps RunUntil, not on the socket's thread.
			Assert.Same(Thread.CurrentThread, handlerThread);
		}

		[Fact]
		public void ConnectionDestroyEndsTheSessionExceptMaintenanceForAnAllowedAccount()
		{
			Game.LogIn();
			Game.Connect(new CCharacter { id = "character1" });
			// with the account allowed, the ServerMaintenance push is passed over and only
			// DuplicateLogin ends the session.
			Session.instance.GetConfig().maintenanceAllowedAccountIds.Add(PhoneInterface.authProvider.localUser.GetAccountId());

			Game.server.TcpPush("SConnectionDestroy", new JObject { ["type"] = "ServerMaintenance" });
			Game.server.TcpPush("SConnectionDestroy", new JObject { ["type"] = "DuplicateLogin" });

			Assert.True(Game.RunUntil(() => Game.Top<MessageBoxPanel>() != null, 10), "message box");
			Assert.False(Session.instance.isLoggedIn);
			// the passed-over push must not open a box of its own.
			Assert.Single(UI.GetAllPanelContextsInStack().OfType<MessageBoxPanel>());
			MessageBoxPanel box = Game.Top<MessageBoxPanel>();
			Assert.Equal(ST.Get("titleConnectionLostDuplicateLogin"), box.Title);
			// the box's first button quits the application.
			box.OnClickButton0();
			Assert.True(Game.RunUntil(() => EngineLoop.quitRequested, 5), "Application.Quit");
		}
	}
}
