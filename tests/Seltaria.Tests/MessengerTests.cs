using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Seltaria.Tests
{
	// the messenger (a talk with a friend, message rewards, block/unblock); the Seltaria gift box in the admin talk.
	public class MessengerTests : IDisposable
	{
		/// <summary>
		/// The real-time link is closed after each test, so no test starts on the connection or
		/// pushes of the one before it.
		/// </summary>
		public void Dispose()
		{
			TcpServer.Disconnect();
		}

		// a list's item as its grid would show it (the blank prefab has no grid): a blank item bound by the list's binder
		static TItem Shown<TItem>(ListItemSource list, int index) where TItem : ListItemContext
		{
			// The prefab must be named exactly as the item type under Prefab/UIListItem; otherwise
			// Load finds nothing and Instantiate throws.
			TItem item = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/UIListItem/" + typeof(TItem).Name)).GetComponent<TItem>();
			// The list's own binder fills the row, so the row shows what the list's grid would
			// show for this index.
			list.Binder(index, item, list[index]);
			return item;
		}

		// the main menu, a followed friend, and the talk with them opened from the status bar's messenger button
		static MessengerTalkPanel OpenTalk(CFriend friend)
		{
			Game.MainMenu();
			// The friend is followed before the messenger opens, so the talk opens for a friend
			// already in the list.
			GameData.Followings.Add(friend);

			UI.instance.statusBar.OnClickMessenger();
			MessengerPanel messenger = Game.Appeared<MessengerPanel>();
			messenger.InitChatRoom(friend);
			MessengerTalkPanel talk = messenger._messengerTalk;
			// the talk listens for the friend's pushes once its MessengerGetMsg is answered
			var listening = (System.Collections.IDictionary)typeof(MessengerManager).GetField("newMsgHandlers", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			// Both conditions must hold. The panel can be active before its MessengerGetMsg is
			// answered, and pushes sent before then would not reach the talk.
			Assert.True(Game.RunUntil(() => listening.Contains(friend.id) && talk.gameObject.activeSelf, 10), "talk not opened");
			return talk;
		}

		// the friend's message with a reward, pushed on the real-time link, until the talk shows it; returns it
		static CMessengerTalkElem PushReward(CFriend friend, ListItemSource talks, string msg, JObject reward)
		{
			// The sender and the speaker are both the friend, so the message lands in this talk
			// rather than the player's own. A fresh reward id each call keeps two pushes from
			// sharing one claim.
			Game.server.TcpPush("SMessengerMsgReach", new JObject
			{
				["sender"] = friend.id,
				["talkElem"] = new JObject
				{
					["speaker"] = friend.id, ["msg"] = msg, ["time"] = Util.GetCurrentJavascriptTimestamp(),
					["rewardInfo"] = new JObject { ["id"] = Guid.NewGuid().ToString("N"), ["reward"] = reward },
				},
			});
			// The wait needs the last row to carry a reward. A row from the player's own earlier
			// message therefore does not end it.
			Assert.True(Game.RunUntil(() => talks.Count > 0 && ((CMessengerTalkElem)talks[talks.Count - 1]).rewardInfo != null, 10), "friend's message not shown");
			return (CMessengerTalkElem)talks[talks.Count - 1];
		}

		// from the status bar's messenger button a talk with a friend is opened; the player's message is sent,
		// the friend's pushed message is shown, its reward taken, and the friend blocked (listed by the kept player's name and
		// exp) then unblocked from the settings
		[Fact]
		public void TalkWithAFriendSendsReceivesRewardsAndBlocks()
		{
			var friend = new CFriend { id = "seltaria:100002", name = "Mina" };
			MessengerTalkPanel talk = OpenTalk(friend);
			MessengerPanel messenger = Game.Top<MessengerPanel>();
			var talks = Game.Field<ListItemSource>(talk, "_talkingList");

			// The count is taken first, so the checks below count only the requests this test
			// causes.
			int sent = Game.server.HttpReceived("/api/MessengerSendMsg");
			// The spaces around the text are sent on purpose. The row below must hold the trimmed
			// text.
			Game.Field<SolnetiaInputField>(talk, "_solnetiaInput").text = " Hello Mina ";
			talk.OnSubmitTalk();
			Assert.True(Game.RunUntil(() => Game.server.HttpReceived("/api/MessengerSendMsg") == sent + 1, 10), "message not sent");
			var mine = (CMessengerTalkElem)talks[talks.Count - 1];
			Assert.Equal("Hello Mina", mine.msg);
			Assert.True(mine.IsMe());

			var gift = PushReward(friend, talks, "A gift for you", new JObject { ["type"] = "money", ["param"] = new JArray(250) });
			Assert.Equal("A gift for you", gift.msg);
			// The talk is open when the message arrives, so the message is not counted as new for
			// the friend.
			Assert.Equal(0, MessengerManager.GetNewMsgCntByFriendId(friend.id));

			int money = GameData.Account.money;
			Shown<MessengerTalkListItemContext>(talks, talks.Count - 1)._rewardReceiveBtn.onClick.Invoke();
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(gift.rewardInfo.isReceived);
			Assert.True(Game.RunUntil(() => GameData.Account.money == money + 250, 10), "reward not applied");
			// Taking the reward also sends a thanks message, which is the second MessengerSendMsg
			// after the snapshot.
			Assert.True(Game.RunUntil(() => Game.server.HttpReceived("/api/MessengerSendMsg") == sent + 2, 10), "no thanks sent");
			// the message's reward is claimed once
			ErrorCode again = ErrorCode.None;
			// The same reward is asked again straight from the packet. The error handler returns
			// true and keeps the code, so the refusal can be checked without a message box.
			new Packet.MessengerRewardGet(gift.rewardInfo.GetIdForReceiveReward(), gift.rewardInfo).Send(r => { }, (ec, em) => { again = ec; return true; });
			Assert.True(Game.RunUntil(() => again == ErrorCode.RewardNotExist, 10), "claimed twice");

			talk.OnClickBlock();
			Game.Appeared<MessageBoxPanel>().OnClickButton0();
			Assert.True(Game.RunUntil(() => messenger._messengerTab.gameObject.activeSelf && !talk.gameObject.activeSelf, 10), "talk not closed on block");

			UI.Appear<SettingsDialog>();
			Game.Appeared<SettingsDialog>().OnClickViewBlockList();
			var blocked = Game.Field<ListItemSource>(Game.Appeared<BlockMsgListDialog>(), "items");
			CFriend row = ((BlockMsgUserListItemContext.DataPrototype)blocked[blocked.Count - 1]).friend;
			// The CFriend made above sets no exp. The 200 must come from the server's kept player,
			// which shows the row was filled by the server.
			Assert.Equal(new object[] { friend.id, "Mina", 200 }, new object[] { row.id, row.name, row.exp });
			int count = blocked.Count;
			Shown<BlockMsgUserListItemContext>(blocked, count - 1).OnClickUnblock();
			Assert.True(Game.RunUntil(() => blocked.Count == count - 1, 10), "not unblocked");
			// count is reused to hold how many times the friend still appears in the server's
			// block list.
			new Packet.MessengerBlockListGet().Send(d => count = d.blockList.Count(f => f.id == friend.id));
			Assert.True(Game.RunUntil(() => count == 0, 10), "still blocked on the server");
		}

		// the players the server keeps are recommended, and the friend search typed as the host types it finds one by part of
		// her name; her talk brings her message with a gift, she is followed by her name and removed from the game-friend tab,
		// each kept for the next log-in
		[Fact]
		public void SearchFindsAKeptPlayerWhoseTalkBringsAGift()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			UI.instance.statusBar.OnClickMessenger();
			MessengerPanel messenger = Game.Appeared<MessengerPanel>();
			MessengerTabPanel tab = messenger._messengerTab;
			// Tab 3 is the friend search, which lists the server's recommended players before
			// anything is typed.
			tab.OnClickTab(3);
			var found = Game.Field<ListItemSource>(tab, "friendSearchList");
			Assert.True(Game.RunUntil(() => found.Count == 4, 10), "the kept players not recommended");
			// a row's panel is the messenger (its binder's), so `type` reaches the tab's own field
			Assert.Same(messenger, messenger.GetComponentInChildren<MessengerFriendSearchListItemContext>().parent);
			// The text is typed through the host's `type` command into the tab's
			// _friendSearchInput field, which the assertion above shows the command can reach.
			Host.Program.Run(new[] { "type", "_friendSearchInput", "ros" });
			tab.OnClickFriendSearch();
			Assert.True(Game.RunUntil(() => found.Count == 1, 10), "no player found");
			var rose = (CFriend)found[0];
			Assert.Equal("Rose", rose.name);

			// The talk is opened without following her first. Following is checked separately
			// below.
			messenger.InitChatRoom(rose);
			MessengerTalkPanel talk = messenger._messengerTalk;
			var talks = Game.Field<ListItemSource>(talk, "_talkingList");
			Assert.True(Game.RunUntil(() => talks.Count > 0 && ((CMessengerTalkElem)talks[talks.Count - 1]).rewardInfo != null, 10), "no gift in her talk");
			Assert.True(((CMessengerTalkElem)talks[talks.Count - 1]).IsRewardReceivable());
			talk.OnClickAddFriend();
			Assert.True(Game.RunUntil(() => GameData.Followings.Any(f => f.id == rose.id && f.name == "Rose"), 10), "not followed");
			// Logging in again reloads Followings from the server, so the check proves the follow
			// was kept and not just added on the client.
			Game.LogInAgain();
			Assert.Contains(GameData.Followings, f => f.id == rose.id && f.name == "Rose");

			talk.OnClickBackInner();
			tab.OnClickTab(1);
			Assert.True(Game.RunUntil(() => messenger.GetComponentInChildren<MessengerFriendListItemContext>() != null, 10), "no game friend row");
			// The row removed is the first game-friend row. In this test, Rose is the only one
			// followed.
			messenger.GetComponentInChildren<MessengerFriendListItemContext>().OnClickRemove();
			Assert.True(Game.RunUntil(() => !GameData.Followings.Any(f => f.id == rose.id), 10), "not removed");
			Game.LogInAgain();
			Assert.DoesNotContain(GameData.Followings, f => f.id == rose.id);
		}

		// the friends asked of the server by id (as the Kakao friends and the talks ask them) answer with their names when
		// known: a Kakao friend who plays, and the player's own account
		[Fact]
		public void KnownAccountsAreAnsweredByName()
		{
			Game.Enter();
			System.Collections.Generic.List<CFriend> friends = null;
			GameData.GetFriendsByIds(new System.Collections.Generic.List<string> { "seltaria:100002", GameData.Account.id }, f => friends = f);
			Assert.True(Game.RunUntil(() => friends != null, 10), "no friends answered");
			// The names must come back in the order the ids were asked.
			Assert.Equal(new[] { "Mina", GameData.Account.name }, friends.Select(f => f.name));
		}

		// a kept player's roulette is rolled from her talk; the roulette marks the slot won, shows the reward and gives
		// it, once: with the server started again, her message is not delivered again and its roulette is refused; a roulette
		// sent to her is rolled by the player once, also refused after the restart
		[Fact]
		public void FriendsRouletteIsRolledAndShowsTheRewardWon()
		{
			// A fresh file for each run means the server starts with nothing kept. Passing the
			// same file to both restarts lets the second restart read what the first run kept.
			string kept = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SeltariaTests", Guid.NewGuid().ToString("N") + ".json");
			Game.RestartServer(kept);
			var friend = new CFriend { id = "local:lily", name = "Lily" };
			MessengerTalkPanel talk = OpenTalk(friend);
			var talks = Game.Field<ListItemSource>(talk, "_talkingList");
			Assert.True(Game.RunUntil(() => talks.Count > 0 && ((CMessengerTalkElem)talks[talks.Count - 1]).rewardInfo != null, 10), "no roulette in her talk");
			var roulette = (CMessengerTalkElem)talks[talks.Count - 1];

			int money = GameData.Account.money;
			Shown<MessengerTalkListItemContext>(talks, talks.Count - 1)._rewardReceiveBtn.onClick.Invoke();
			Assert.True(talk._dialogRoulettePanel.gameObject.activeSelf);
			talk._dialogRoulettePanel._rollBtn.onClick.Invoke();
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(roulette.rewardInfo.isReceived);
			// The roulette's reward here is 100 money.
			Assert.True(Game.RunUntil(() => GameData.Account.money == money + 100, 10), "reward not applied");
			// the player's roulette sent to her: its row has no receive button, as hers has; the player rolls its own copy once
			Assert.True(Shown<MessengerTalkListItemContext>(talks, talks.Count - 1)._rewardReceiveBtn.gameObject.activeSelf);
			int gem = GameData.Account.gem;
			// The roulette is sent to her and confirmed. The player then rolls the copy that opens
			// for them.
			talk.FriendRoulettePresent("gem_bronze");
			Game.Appeared<MessageBoxPanel>().OnClickButton0();
			Assert.True(Game.RunUntil(() => talk._dialogRoulettePanel.messengerRewardId == string.Empty, 10), "own roulette not opened");
			// The last row is now the player's own sent roulette, which has no receive button.
			Assert.False(Shown<MessengerTalkListItemContext>(talks, talks.Count - 1)._rewardReceiveBtn.gameObject.activeSelf);
			talk._dialogRoulettePanel._rollBtn.onClick.Invoke();
			Assert.True(Game.RunUntil(() => GameData.Account.gem == gem + 5, 10), "own roulette not rolled");
			// A null message reward id with the roulette name asks for the player's own roll
			// again, and the server refuses it.
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.RouletteRewardGet(null, "gem_bronze", false)));

			// Restarting with the same file makes the server reload the kept claims and delivered
			// messages.
			Game.RestartServer(kept);
			Game.LogInAgain();
			System.Collections.Generic.List<CMessengerTalkElem> again = null;
			new Packet.MessengerGetMsg(friend.id).Send(r => again = r.msgs);
			Assert.True(Game.RunUntil(() => again != null, 10), "talk not answered");
			// Her message was delivered before the restart, so it is not delivered again.
			Assert.Empty(again);
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.RouletteRewardGet(roulette.rewardInfo.GetIdForReceiveReward(), null, false)));
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.RouletteRewardGet(null, "gem_bronze", false)));
		}

		// the gifts waiting in the SDK, got as the login screen gets them, are shown in the admin's talk with their rewards;
		// a claimed gift is consumed in the SDK, so the gifts got at the next log-in no longer hold it
		[Fact]
		public void SdkGiftsAreShownInTheAdminTalk()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			// This is the same request the login screen makes. asset is true only when the gifts
			// were got.
			AsyncRequest<bool> refresh = CSeltariaGiftInventory.RefreshSeltariaGifts();
			Assert.True(Game.RunUntil(() => refresh.isDone, 10), "gifts not got");
			Assert.True(refresh.asset);

			UI.instance.statusBar.OnClickMessenger();
			MessengerPanel messenger = Game.Appeared<MessengerPanel>();
			messenger._messengerTab.OnClickMaster();
			MessengerTalkPanel talk = messenger._messengerTalk;
			var talks = Game.Field<ListItemSource>(talk, "_talkingList");
			Assert.True(Game.RunUntil(() => talks.Count > 0, 10), "admin talk empty");
			Assert.True(talk.isMessengerMasterMode);
			var gift = (CMessengerTalkElem)talks[talks.Count - 1];
			Assert.Equal("Welcome to Seltaria!", gift.msg);
			Assert.Equal(5001, gift.rewardInfo.seltariaId);
			Assert.Equal(RewardType.gem, gift.rewardInfo.reward.type);
			Assert.True(gift.IsRewardReceivable());

			// claimed, the gift gives its own reward and is consumed
			int gem = GameData.Account.gem;
			Shown<MessengerTalkListItemContext>(talks, talks.Count - 1)._rewardReceiveBtn.onClick.Invoke();
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(gift.rewardInfo.isReceived);
			// The expected gems come from the gift's own reward parameter, so the test holds for
			// any amount in the gift.
			Assert.True(Game.RunUntil(() => GameData.Account.gem == gem + Convert.ToInt32(gift.rewardInfo.reward.param[0]), 10), "gift's own reward not given");
			// A consumed gift is no longer held by the inventory, so the next refresh will not
			// offer it.
			Assert.True(Game.RunUntil(() => !GameData.SeltariaGiftInventory.HasSeltariaGiftById(5001), 10), "gift still offered");
		}
	}
}
