using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Seltaria.Tests
{
	// the feature managers: TutorialManager, FamilyManager with the SFamily* pushes,
	// MessengerManager with SMessengerMsgReach.
	public class ManagerTests : IDisposable
	{
		CTutorialDefinition servedTutorials;
		CTutorialST servedTutorialSteps;

		public void Dispose()
		{
			TcpServer.Disconnect();
			// The definitions are put back only when this test replaced them, so later tests see
			// the served tutorials. The manager is switched off again.
			if (servedTutorials != null)
			{
				Def.tutorialDefinition = servedTutorials;
				Def.tutorialST = servedTutorialSteps;
				TutorialManager.Instance.enable = false;
			}
		}

		// a tutorial starts when its first phase's panel appears, the next phase waits for its own panel,
		// and the last one sends TutorialDone and marks it done, so it never starts again
		[Fact]
		public void TutorialRunsPhaseByPhaseAndCompletesOnce()
		{
			Game.LogIn();
			servedTutorials = Def.tutorialDefinition;
			servedTutorialSteps = Def.tutorialST;
			// Only this tutorial is defined, so no other can start and take the balloon.
			Def.tutorialDefinition = JsonMapper.Deserialize<CTutorialDefinition>(
				"{\"tutorial\":{\"LuckyBoxNormal\":{\"enable\":true,\"phase\":[\"LuckyBoxNormal_1\",\"LuckyBoxNormal_2\"]}}}");
			TutorialManager tutorial = TutorialManager.Instance;
			var balloon = tutorial.transform.Find("Message").GetComponent<Text>();
			tutorial.enable = true;
			int tickets = GameData.Account.gachaTicket;
			// Counted from here, so only this test's TutorialDone requests are compared.
			int done = Game.server.HttpReceived("/api/TutorialDone");

			UI.Appear<ShoppingPanel>(p => p.Init(GA.PathIntoShop.None));
			Assert.True(Game.RunUntil(() => tutorial.CurrentRunningTutorial != null, 10), "started on the shop");
			Assert.Equal("LuckyBoxNormal", tutorial.CurrentRunningTutorial.Name);
			// One ticket more while the tutorial runs, back to the starting count once it is done.
			Assert.Equal(tickets + 1, GameData.Account.gachaTicket);
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf, 10), "no balloon in the shop");
			Assert.Equal(Def.tutorialST.phase["LuckyBoxNormal_1"][0].text, balloon.text);

			// the balloon is tapped: phase 1 ends, phase 2 waits for the lucky box shop, whose balloon then ends it
			tutorial.OnClickMessage();
			// A short run of frames, enough for a wrong early completion to show.
			Game.RunUntil(() => false, 0.3f);
			Assert.True(tutorial.CurrentRunningTutorial != null, "ended before its last phase");
			Assert.False(GameData.Account.CheckTutorialDone("LuckyBoxNormal"));

			Game.Top<ShoppingPanel>().OnClickLuckyBox();
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf && balloon.text == Def.tutorialST.phase["LuckyBoxNormal_2"][0].text, 10), "no balloon in the lucky box shop");
			tutorial.OnClickMessage();
			Assert.True(Game.RunUntil(() => tutorial.CurrentRunningTutorial == null, 10), "completed on the lucky box shop");
			Assert.Equal(tickets, GameData.Account.gachaTicket);
			Assert.True(GameData.Account.CheckTutorialDone("LuckyBoxNormal"));
			Assert.True(Game.RunUntil(() => Game.server.HttpReceived("/api/TutorialDone") == done + 1, 10), "TutorialDone sent");

			UI.Appear<ShoppingPanel>(p => p.Init(GA.PathIntoShop.None));
			// A full second of frames on the shop: a done tutorial must not restart, nor give its
			// ticket again.
			Game.RunUntil(() => false, 1f);
			Assert.True(tutorial.CurrentRunningTutorial == null, "started again");
			Assert.Equal(tickets, GameData.Account.gachaTicket);
		}

		// the first tutorial starts on a new player's main menu with its balloon; tapped, its last phase waits for the
		// world tour, where it is done (TutorialDone); the next one (Single1, after Start) then starts on stage 1-1 and
		// runs through its dress-up, battle and result into Single2 on stage 1-2
		[Fact]
		public void FirstTutorialShowsItsBalloonAndIsDoneWhenTapped()
		{
			MainMenuPanel menu = Game.MainMenu();
			TutorialManager tutorial = TutorialManager.Instance;
			var balloon = tutorial.transform.Find("Message").GetComponent<UnityEngine.UI.Text>();
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf, 10), "no balloon");
			Assert.Equal("Start", tutorial.CurrentRunningTutorial.Name);
			Assert.Equal("Welcome to Seltaria, Alice!", balloon.text);
			int done = Game.server.HttpReceived("/api/TutorialDone");

			tutorial.OnClickMessage();
			Game.RunUntil(() => false, 3f);
			Assert.False(GameData.Account.CheckTutorialDone("Start"));
			menu.OnClickFashionShow();
			SingleModePanel map = Game.Appeared<SingleModePanel>(20f);
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf, 10), "no balloon on the world tour");
			Assert.Equal(Def.tutorialST.phase["Start_3"][0].text, balloon.text);
			tutorial.OnClickMessage();
			Assert.True(Game.RunUntil(() => tutorial.CurrentRunningTutorial == null && Game.server.HttpReceived("/api/TutorialDone") == done + 1, 10), "TutorialDone not sent");
			Assert.True(GameData.Account.CheckTutorialDone("Start"));

			map.OnClickStage(0);
			Game.Appeared<SingleModeStageEnterDialog>(20f).OnClickEnter();
			SingleModeStagePanel stage = Game.Appeared<SingleModeStagePanel>(20f);
			// Next is clicked every frame until the tutorial starts, since the stage page may need
			// more than one.
			Assert.True(Game.RunUntil(() => { stage.OnClickNext(); return tutorial.CurrentRunningTutorial != null; }, 20f), "no tutorial on stage 1-1");
			Assert.Equal("Single1", tutorial.CurrentRunningTutorial.Name);
			// Single1: the dress-up brings the stage's outfit but a top; the highlighted item (the first row) tapped completes it
			stage.OnClickStart();
			FashionShowMyBagPanel bag = Game.Appeared<FashionShowMyBagPanel>(20f);
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf, 10), "no balloon on the dress-up");
			tutorial.OnClickMessage();
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf && balloon.text == Def.tutorialST.phase["Single1_2"][1].text, 10), "no item to tap");
			Assert.False(bag.EnsureRequiredPartForFashionShow(false));
			// The first row of the grid is the item the tutorial highlights.
			bag.transform.Find("costumeObj/Panel_item/Scroll View/Grid_item/0").GetComponent<Button>().onClick.Invoke();
			Assert.True(Game.RunUntil(() => bag.EnsureRequiredPartForFashionShow(false), 10), "outfit not complete");
			// the battle stops at its photo time until the balloon is tapped, then gives the stage's result and its rewards
			bag.OnClickOK();
			SingleFashionBattlePanel battle = Game.Appeared<SingleFashionBattlePanel>(20f);
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf, 40), "no balloon at the photo time");
			tutorial.OnClickMessage();
			Assert.True(Game.RunUntil(() => Game.Field<Button>(Game.Field<FashionBattleScoreContext>(battle, "scoreContext"), "_btnShowResult").gameObject.activeSelf, 60f), "battle not over");
			battle.OnClickShowResult();
			SimpleRewardGetPanel rewards = Game.Appeared<SimpleRewardGetPanel>(20f);
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf, 10), "no balloon on the rewards");
			tutorial.OnClickMessage();
			Game.RunUntil(() => false, 1f);
			rewards.OnClickBack();
			// Next: Single1 is done, and Single2 starts on stage 1-2, whose wished item the player has not
			SingleModeStageResultPanel result = Game.Appeared<SingleModeStageResultPanel>(20f);
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf, 10), "no balloon on the result");
			Game.RunUntil(() => false, 1f);
			result._btnNextStage.onClick.Invoke();
			Assert.True(Game.RunUntil(() => GameData.Account.CheckTutorialDone("Single1"), 20f), "Single1 not done");
			Game.Appeared<SingleModeStageEnterDialog>(20f).OnClickEnter();
			SingleModeStagePanel next = Game.Appeared<SingleModeStagePanel>(20f);
			Assert.Equal(2, next.stageNum);
			Assert.True(Game.RunUntil(() => { next.OnClickNext(); return balloon.gameObject.activeSelf; }, 20f), "no tutorial on stage 1-2");
			Assert.Equal("Single2", tutorial.CurrentRunningTutorial.Name);
			Assert.Equal(Def.tutorialST.phase["Single2_1"][0].text, balloon.text);
			// Single4's dye (its confirm shows 0) is free; chapter 1's outro gives the npc request's design, which, as its costume
			// and design source a new character does not own, leaves SingleOutro1..3 to run; the contest tutorial's end keeps the
			// reward of rank 1 that its result showed and applied
			int money = GameData.Account.money;
			// The character's first item is dyed with the red palette in slot 0.
			var dye = new Dictionary<string, List<DyeConsumeInfo>> { [GameData.Items[0].id] = new List<DyeConsumeInfo> { new DyeConsumeInfo { slotId = 0, paletteName = "red" } } };
			bool dyed = false, designed = false, contested = false, selected = false;
			new Packet.DressDye(dye, true).Send(r => dyed = true);
			new Packet.SingleModeStageOutroRewardGet(1, 1, 5).Send(r => designed = true);
			new Packet.TutorialDone("Contest", new List<CReward>()).Send(r => contested = true);
			Assert.True(Game.RunUntil(() => dyed && designed && contested, 10f), "not dyed, no outro reward or contest tutorial not done");
			// The rank 1 reward of the contest that applies now, read before logging in again, so
			// the money check below can add it.
			int reward = Def.contestDefinition.rewards[Def.contestDefinition.GetCurrentAppliedContestInfo(Util.SyncUtcNow).ingameRew][0][0].GetPureAmount();
			// kept for the next log-in
			Game.LogInAgain();
			Assert.True(GameData.Account.CheckTutorialDone("Start"));
			Assert.Equal(money + reward, GameData.Account.money);
			new Packet.CharacterSelect(GameData.MyCharacters[0]).Send(r => selected = true);
			Assert.True(Game.RunUntil(() => selected, 10f), "not selected");
			Assert.True(GameData.Items.GetItemByItemId(Def.singleModeDefinition.npcRequests[101].costume).IsDesign());
			Assert.True(HardcodeTutorial.SingleOutro3.SingleOutro3_1.CheckSpecificCondition());
		}

		// after Start, the messenger's tutorial runs in the admin's talk, opened by the admin's button its first balloon points at: the player's tap on
		// the send button (not the balloon) lists the new player's gem_bronze roulette, which is sent to the admin; the admin thanks
		// and sends a roulette back, whose receive opens the tutorial's roulette and whose roll gives its reward; the tutorial is then done
		[Fact]
		public void MessengerTutorialRollsTheAdminsRoulette()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			AsyncRequest<bool> gifts = CSeltariaGiftInventory.RefreshSeltariaGifts();
			Assert.True(Game.RunUntil(() => gifts.isDone, 10), "gifts not got");
			// Start must be done before the event list and the messenger's tutorial can come.
			new Packet.TutorialDone("Start", new System.Collections.Generic.List<CReward>()).Send();
			// a player back with today's attendance and login events claimed: the event list pops up over the main menu
			// (after Start is done), and once it is closed the notification card shows
			new Packet.EventRewardGet(QuizEventType.attend, "attend_01").Send();
			new Packet.EventRewardGet(QuizEventType.login, "login_01").Send();
			new Packet.EventRewardGet(QuizEventType.login, "newStartReward").Send();
			// Every receivable event must be claimed first. Otherwise the list would stay open
			// over the menu.
			Assert.True(Game.RunUntil(() => GameData.EventInfo.GetOneEventReceivable() == null && !GameData.EventInfo.IsAttendEventReceivable(), 10), "not claimed");
			UI.Appear<CharacterSelectPanel>();
			Game.Appeared<CharacterSelectPanel>(20f).OnClickCharacterSelect(0);
			Game.Appeared<EventListDialog>(20f).OnClickBack();
			MainMenuPanel menu = Game.Appeared<MainMenuPanel>();
			CanvasGroup card = Game.Field<CanvasGroup>(menu.GetComponentInChildren<NotiManager>(), "_group");
			Assert.True(Game.RunUntil(() => card.gameObject.activeSelf && card.alpha == 1f, 10), "no card shown");
			TutorialManager tutorial = TutorialManager.Instance;
			var balloon = tutorial.transform.Find("Message").GetComponent<Text>();
			var steps = Def.tutorialST.phase["Messenger_2"];

			UI.instance.statusBar.OnClickMessenger();
			MessengerPanel messenger = Game.Appeared<MessengerPanel>();
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf, 10), "no balloon on the messenger");
			Assert.Equal("Messenger", tutorial.CurrentRunningTutorial.Name);
			// the balloon's tap leaves its finger; opened by the admin's button under its finger, the admin's talk starts empty, as the tutorial counts its rows
			tutorial.OnClickMessage();
			Game.RunUntil(() => false, 0.5f);
			Assert.True(tutorial.transform.Find("Marker_hard_finger").gameObject.activeSelf);
			messenger._messengerTab.transform.Find("_masterBtn").GetComponent<Button>().onClick.Invoke();
			MessengerTalkPanel talk = messenger._messengerTalk;
			var talks = Game.Field<ListItemSource>(talk, "_talkingList");
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf && balloon.text == steps[0].text, 10), "no balloon in the admin's talk");
			// The tutorial counts the talk's rows, so the admin's talk must start empty.
			Assert.Equal(0, talks.Count);
			// the send button's tap, not the balloon's, lists the roulette to send
			tutorial.OnClickMessage();
			Game.RunUntil(() => false, 0.5f);
			Assert.False(talk._dialogMyRouletteCase.activeSelf);
			talk._openRouletteSendDialogBtn.onClick.Invoke();
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf && balloon.text == steps[1].text, 10), "roulette list not opened");
			// The new player's only roulette is gem_bronze.
			Assert.Equal("gem_bronze", ((FriendRouletteSelectListItemContext.DataPrototype)talk._friendRoultteList[0]).roulette.Key);
			talk._friendRoultteList.GetComponentInChildren<FriendRouletteSelectListItemContext>().OnClick();
			Game.Appeared<MessageBoxPanel>().OnClickButton0();
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf && balloon.text == steps[7].text, 10), "no roulette from the admin");
			// The roulette sent to the admin leaves the player with none.
			Assert.Equal(0, GameData.Account.rouletteInfo.roulettes["gem_bronze"]);

			int money = GameData.Account.money;
			// The third row is the admin's roulette, after the player's send and the admin's
			// thanks.
			talk._gridEx.GetChild(2).GetComponent<MessengerTalkListItemContext>()._rewardReceiveBtn.onClick.Invoke();
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf && balloon.text == steps[8].text, 10), "roulette not opened");
			Assert.True(talk._dialogRoulettePanel.gameObject.activeSelf);
			talk._dialogRoulettePanel._rollBtn.onClick.Invoke();
			Assert.True(Game.RunUntil(() => tutorial.CurrentRunningTutorial == null, 20), "tutorial not over");
			Assert.True(GameData.Account.CheckTutorialDone("Messenger"));
			// The roll's reward is 100 money.
			Assert.True(Game.RunUntil(() => GameData.Account.money == money + 100, 10), "roulette's reward not given");
		}

		// the pushes join the player (accept), add and remove members (leave), and drop the player's family (kick)
		[Fact]
		public void FamilyPushesChangeTheMembersAndThePlayersFamily()
		{
			Game.LogIn();
			Game.Connect(new CCharacter { id = "c1", gender = Gender.w });
			string me = GameData.Account.id;
			// A new id each run, so no member of an earlier run on the same server clashes.
			string other = "local:" + Guid.NewGuid().ToString("N");

			Game.server.TcpPush("SFamilyJoinMemberAccept", new JObject { ["familyId"] = "f1" });
			Assert.True(Game.RunUntil(() => FamilyManager.GetFamily() != null && FamilyManager.GetFamily()._id == "f1", 10), "family info got");
			Assert.Equal("f1", GameData.Account.fId);
			// Accepted into f1, the family holds only the player.
			Assert.Equal(new[] { me }, FamilyManager.GetFamily().members.Select(m => m.aId));
			Assert.NotNull(FamilyManager.GetFamilyMemberById(me));

			Game.server.TcpPush("SFamilyJoinMember", new JObject
			{
				["newMember"] = new JObject { ["aId"] = other },
				["detailInfo"] = new JObject { ["id"] = other, ["name"] = "Bo", ["lev"] = 3, ["authType"] = "member" },
			});
			Assert.True(Game.RunUntil(() => FamilyManager.GetFamilyMemberById(other) != null, 10), "member joined");
			Assert.Equal(new[] { me, other }, FamilyManager.GetFamily().members.Select(m => m.aId));
			// memberCnt follows the members list.
			Assert.Equal(2, FamilyManager.GetFamily().memberCnt);

			Game.server.TcpPush("SFamilyChangeAuthMember", new JObject { ["changedMemberId"] = other, ["auth"] = "represent" });
			Assert.True(Game.RunUntil(() => FamilyManager.GetFamilyMemberAuthTypeById(other) == CFamily.FamilyAuthType.represent, 10), "auth changed");
			// the player joined f1 as a member (it is not theirs to represent): the hand-over leaves them so
			Assert.Equal(CFamily.FamilyAuthType.member, FamilyManager.GetFamilyMemberAuthTypeById(me));

			Game.server.TcpPush("SFamilyLeaveMember", new JObject { ["leaveMemberId"] = other });
			Assert.True(Game.RunUntil(() => FamilyManager.GetFamilyMemberById(other) == null, 10), "member left");
			Assert.Equal(new[] { me }, FamilyManager.GetFamily().members.Select(m => m.aId));
			Assert.Equal(1, FamilyManager.GetFamily().memberCnt);
			// Another member leaving keeps the player's family.
			Assert.Equal("f1", GameData.Account.fId);

			Game.server.TcpPush("SFamilyLeaveMember", new JObject { ["leaveMemberId"] = me });
			Assert.True(Game.RunUntil(() => FamilyManager.GetFamily() == null, 10), "player kicked");
			// The player's own leave drops the family and clears fId.
			Assert.Null(GameData.Account.fId);
			Assert.False(FamilyManager.IsJoinFamily());
			Assert.Null(FamilyManager.GetFamilyMemberById(me));
		}

		// what the representative (the player, who made the family) does to a member comes back as the family's push: an accepted join adds the member
		// (a refused one nobody), a rank change moves the member one rank (a new representative makes the player an elder),
		// a kick removes the member
		[Fact]
		public void TheRepresentativesFamilyChangesArriveByPush()
		{
			Game.LogIn();
			Game.Connect(new CCharacter { id = "c1", gender = Gender.w });
			string me = GameData.Account.id;
			// A fixed id the server knows by name: the name checked below comes from the server,
			// not from this test.
			string other = "local:lily";
			bool refused = false;
			string family = null;
			// fId is set as the reply arrives, so the family's pushes below find the player's
			// family.
			new Packet.FamilyCreate("Lilies", true, 0, "family_symbol_01").Send(d => family = GameData.Account.fId = d.newfamily._id);
			Assert.True(Game.RunUntil(() => family != null, 10), "family made");
			new Packet.FamilyInfoGet(family).Send(d => FamilyManager.SetMyFamilyInfo(d.family, d.memberMap));
			Assert.True(Game.RunUntil(() => FamilyManager.GetFamily()?._id == family, 10), "family info got");

			new Packet.FamilyJoinAccept(family, other, false).Send(r => refused = true);
			Assert.True(Game.RunUntil(() => refused, 10), "refusal answered");
			// Half a second of frames in which a wrong member push could land.
			Game.RunUntil(() => false, 0.5f);
			Assert.Null(FamilyManager.GetFamilyMemberById(other));
			new Packet.FamilyJoinAccept(family, other, true).Send();
			Assert.True(Game.RunUntil(() => FamilyManager.GetFamilyMemberById(other) != null, 10), "member joined");
			Assert.Equal(new[] { me, other }, FamilyManager.GetFamily().members.Select(m => m.aId));
			Assert.Equal("Lily", FamilyManager.GetFamilyMemberById(other).name);

			new Packet.FamilyMemberAuthChange(family, other, true).Send();
			Assert.True(Game.RunUntil(() => FamilyManager.GetFamilyMemberAuthTypeById(other) == CFamily.FamilyAuthType.elder, 10), "made an elder");
			// The same change sent twice: each time moves the member one rank, member to elder,
			// then elder to representative.
			new Packet.FamilyMemberAuthChange(family, other, true).Send();
			Assert.True(Game.RunUntil(() => FamilyManager.GetFamilyMemberAuthTypeById(other) == CFamily.FamilyAuthType.represent, 10), "made the representative");
			// Handing over representation drops the player to elder.
			Assert.Equal(CFamily.FamilyAuthType.elder, FamilyManager.GetFamilyMemberAuthTypeById(me));

			new Packet.FamilyMemberKick(family, other).Send();
			Assert.True(Game.RunUntil(() => FamilyManager.GetFamilyMemberById(other) == null, 10), "member kicked");
			Assert.Equal(1, FamilyManager.GetFamily().memberCnt);
		}

		// each message that reaches the player counts as unread for its sender and in the total, unless the player
		// blocks messages from non-friends; opening the talk with the friend reads them
		[Fact]
		public void MessagesCountAsUnreadUntilTheTalkIsOpened()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			string friend = "local:" + Guid.NewGuid().ToString("N");
			string stranger = "local:" + Guid.NewGuid().ToString("N");
			int total = MessengerManager.GetTotalNewMsgCnt();
			// The same talk element is reused; each push still counts as one unread message.
			var talk = new JObject { ["speaker"] = friend, ["msg"] = "hi", ["time"] = Util.GetCurrentJavascriptTimestamp() };

			Game.server.TcpPush("SMessengerMsgReach", new JObject { ["sender"] = friend, ["talkElem"] = talk });
			Game.server.TcpPush("SMessengerMsgReach", new JObject { ["sender"] = friend, ["talkElem"] = talk });
			Game.server.TcpPush("SMessengerMsgReach", new JObject { ["sender"] = stranger, ["talkElem"] = talk });
			Assert.True(Game.RunUntil(() => MessengerManager.GetNewMsgCntByFriendId(stranger) == 1, 10), "messages reached");
			Assert.Equal(2, MessengerManager.GetNewMsgCntByFriendId(friend));
			// 2 from the friend and 1 from the stranger.
			Assert.Equal(total + 3, MessengerManager.GetTotalNewMsgCnt());

			GameData.Followings.Add(new CFriend { id = friend, name = "Bo" });
			GameData.GameSettings.BlockMsgWithoutFriend = true;
			// With BlockMsgWithoutFriend on, the stranger's second message is not counted. The
			// friend, now among the followings, still is.
			Game.server.TcpPush("SMessengerMsgReach", new JObject { ["sender"] = stranger, ["talkElem"] = talk });
			Game.server.TcpPush("SMessengerMsgReach", new JObject { ["sender"] = friend, ["talkElem"] = talk });
			Assert.True(Game.RunUntil(() => MessengerManager.GetNewMsgCntByFriendId(friend) == 3, 10), "the friend's message reached");
			Assert.Equal(1, MessengerManager.GetNewMsgCntByFriendId(stranger));

			MessengerPanel messenger = null;
			UI.Appear<MessengerPanel>(null, null, p => messenger = p);
			Assert.True(Game.RunUntil(() => messenger != null, 10), "messenger");
			messenger.InitChatRoom(friend);
			Assert.True(Game.RunUntil(() => MessengerManager.GetNewMsgCntByFriendId(friend) == 0, 10), "talk read");
			// Opening the friend's talk reads their 3. The stranger's 1 stays in the total.
			Assert.Equal(total + 1, MessengerManager.GetTotalNewMsgCnt());
		}
	}
}
