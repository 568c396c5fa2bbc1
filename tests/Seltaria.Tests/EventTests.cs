using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Seltaria.Tests
{
	// family, missions, ranking, collection, events: each through its panel's own handlers.
	public class EventTests
	{
		// a modal picked from: gone, its closing callback run
		static void Closed<T>() where T : PanelContext
		{
			Assert.True(Game.RunUntil(() => UI.GetPanelContextIfExists<T>() == null, 10), typeof(T).Name + " not closed");
			Game.RunUntil(() => false, 0.1f);
		}

		static void Confirm()
		{
			Game.Appeared<MessageBoxPanel>().OnClickButton0();
		}

		// the event's banner in the event list, tapped as EventListItemContext.OnClick does
		static void OpenFromEventList(string eventId)
		{
			UI.Appear<EventListDialog>();
			var events = Game.Field<ListItemSource>(Game.Appeared<EventListDialog>(), "_items");
			var row = Enumerable.Range(0, events.Count).Select(i => (EventListItemContext.DataPrototype)events[i]).Single(e => e.eventId == eventId);
			EventListItemContext.OpenEventPage(Def.eventDefinition.events[row.eventId], row.eventId, null);
		}

		// the panel of that type on top (its opening may still be under way)
		static T Opened<T>() where T : PanelContext
		{
			Assert.True(Game.RunUntil(() => Game.Top<T>() != null, 10), typeof(T).Name + " not opened: " + Host.Program.Describe());
			return Game.Top<T>();
		}

		static bool Sent(string packet, int before)
		{
			return Game.RunUntil(() => Game.server.HttpReceived("/api/" + packet) > before, 10);
		}

		// a tap that the game refuses itself: no request of the packet is sent
		static void NothingSent(string packet, Action tap)
		{
			int before = Game.server.HttpReceived("/api/" + packet);
			tap();
			Game.RunUntil(() => false, 0.3f);
			Assert.Equal(before, Game.server.HttpReceived("/api/" + packet));
		}

		// a completed set's reward, named by the main menu's notification card, whose tap starts its guide: on the
		// collection's set, the row's reward button claims it once (the request sent and the reward shown; a second tap sends
		// nothing) and ends the guide
		[Fact]
		public void CompletedCollectionSetRewardIsClaimedOnce()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			// the collection's set of the character's gender, whose costumes the new character starts with
			string setId = Def.collectionDefinition.setList.First(s => s.Value.gender == GameData.Character.gender).Key;
			Assert.True(GameData.Character.IsCostumeSetRewardReceivable(setId));
			// a player past the first tutorial and the shop's card, the day's events and the survey claimed: the card is the set's reward
			new Packet.TutorialDone("Start", new List<CReward>()).Send();
			new Packet.TutorialDone("ShoppingTutorialNoti", new List<CReward>()).Send();
			new Packet.EventRewardGet(QuizEventType.attend, "attend_01").Send();
			new Packet.EventRewardGet(QuizEventType.login, "login_01").Send();
			new Packet.EventRewardGet(QuizEventType.login, "newStartReward").Send();
			bool surveyed = false;
			new Packet.ResearchAnswerSend("cbtResearch", new List<int> { 0, 0 }).Send(r => new Packet.EventRewardGet(QuizEventType.research, "cbtResearch").Send(rr => surveyed = true));
			Assert.True(Game.RunUntil(() => surveyed && GameData.Account.CheckTutorialDone("ShoppingTutorialNoti"), 10), "not claimed");
			UI.Appear<CharacterSelectPanel>();
			Game.Appeared<CharacterSelectPanel>(20f).OnClickCharacterSelect(0);
			Game.Appeared<EventListDialog>(20f).OnClickBack();
			MainMenuPanel menu = Game.Appeared<MainMenuPanel>();
			NotiManager card = menu.GetComponentInChildren<NotiManager>();
			Assert.True(Game.RunUntil(() => Game.Field<CanvasGroup>(card, "_group").alpha == 1f, 10), "no card shown");
			Assert.Equal(string.Format(ST.Get("notiCollectionRewardRemainTitle"), ST.GetCostumeSetName(setId)), Game.Field<Text>(card, "_title").text);
			TutorialManager tutorial = TutorialManager.Instance;
			var balloon = tutorial.transform.Find("Message").GetComponent<Text>();
			card.OnClickNoti();
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf, 10), "no balloon for the card");
			tutorial.OnClickMessage();
			// the guide's hooked button opens the set's group
			menu._collectionBtn.onClick.Invoke();
			CollectionViewPanel view = Opened<CollectionViewPanel>();
			Assert.True(Game.RunUntil(() => balloon.gameObject.activeSelf, 10), "no balloon on the collection");
			tutorial.OnClickMessage();
			Assert.True(Game.RunUntil(() => balloon.text == Def.tutorialST.phase["CollectionRewardRemainGuide_2"][1].text, 10), "no reward button to tap");

			var row = view.GetComponentsInChildren<CollectionListItemContext>().Single(r => r.data.setId == setId);
			int before = Game.server.HttpReceived("/api/CostumeSetRewardRequest");
			int gem = GameData.Account.gem;
			row._btnGetReward.OnPointerClick(null);
			Game.Appeared<SimpleRewardGetPanel>();
			row.OnClickGetReward();
			Assert.True(Game.RunUntil(() => GameData.Account.CheckTutorialDone("CollectionRewardRemainGuide"), 10), "guide not done");
			Assert.Equal(before + 1, Game.server.HttpReceived("/api/CostumeSetRewardRequest"));
			Assert.False(GameData.Character.IsCostumeSetRewardReceivable(setId));
			// the set's reward given; the claim kept, so the server refuses another
			Assert.True(gem < GameData.Account.gem);
			ErrorCode refused = 0;
			new Packet.CostumeSetRewardRequest(setId).Send(null, (code, message) => { refused = code; return true; });
			Assert.True(Game.RunUntil(() => refused == ErrorCode.RewardNotExist, 10), "claimed twice");
		}

		// the recommended family is joined from its detail panel, where a member's boast comes in the chat and the player's
		// message is kept over a restart of the server, and left again (the account's fId follows); the box filled by the player's
		// energy use is full when the family is opened again; a search by region finds families; a family is created from the
		// create tab at its price
		[Fact]
		public void FamilyIsJoinedLeftSearchedAndCreated()
		{
			string kept = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SeltariaTests", Guid.NewGuid().ToString("N") + ".json");
			Game.RestartServer(kept);
			MainMenuPanel menu = Game.MainMenu();
			int recommended = Game.server.HttpReceived("/api/FamilyRecommandListGet");
			menu.OnClickFamily();
			FamilyPanel panel = Game.Appeared<FamilyPanel>();
			var families = Game.Field<ListItemSource>(panel, "_recommandFamilyItems");
			Assert.True(Game.RunUntil(() => families.Count == 1, 10), "recommended list not shown");
			Assert.True(Game.server.HttpReceived("/api/FamilyRecommandListGet") > recommended);

			FamilyListItemContext row = null;
			Assert.True(Game.RunUntil(() => (row = panel.GetComponentsInChildren<FamilyListItemContext>().FirstOrDefault()) != null, 10), "no recommended family row");
			row.OnClick();
			FamilyDetailPanel detail = Game.Appeared<FamilyDetailPanel>();
			detail.OnClickJoin();
			Assert.True(Game.RunUntil(() => GameData.Account.fId == "fam-open" && Game.Top<FamilyPanel>() != null, 10), "not joined");
			Assert.Equal("fam-open", FamilyManager.GetFamily()._id);
			bool chat = false;
			FamilyManager.RecieveChatList(() => chat = true);
			Assert.True(Game.RunUntil(() => chat, 10), "no chat got");
			Assert.Equal(CFamilyTalkElement.FamilyTalkElementType.Boast, FamilyManager.GetLastChatElem().type);
			Assert.Equal("local:rose", FamilyManager.GetLastChatElem().sender);
			// the member's boast is a row of the chat whose celebrate opens the boast
			FamilyTalkListItemContext boast = null;
			Assert.True(Game.RunUntil(() => (boast = panel.GetComponentsInChildren<FamilyTalkListItemContext>().FirstOrDefault(t => t.data?.member != null)) != null, 10), "no boast row");
			boast.OnClickCelebrate();
			CelebrateContestPanel celebrate = Game.Appeared<CelebrateContestPanel>(20f);
			// the ceremony's walk, from the back of the stage, plays on to the stop
			Transform walker = celebrate._avatarContext.GetAvatar(0).transform;
			Assert.True(Game.RunUntil(() => walker.localPosition.z < -6f, 5) && Game.RunUntil(() => walker.localPosition.z > -1f, 10), "the ceremony's walk not played");
			// the boast's outfit: a row a costume
			celebrate.OnClickShowCostumeList();
			ViewCostumeListDialog costumes = Game.Appeared<ViewCostumeListDialog>();
			int worn = Game.Field<CFamilyBoastElement>(celebrate, "boastInfo").cCostumes.Count;
			Assert.True(worn > 0 && Game.RunUntil(() => costumes.GetComponentsInChildren<DressRoomStockListItemContext>().Length == worn, 10), "no costume rows");
			costumes.OnClickBack();
			celebrate.OnClickBack();
			// the family box's contributions: a row a member, showing the boxes each added, most first
			Game.Appeared<FamilyPanel>().OnClickContributionView();
			FamilyBoxContributionListPanel contributions = Game.Appeared<FamilyBoxContributionListPanel>();
			Assert.True(Game.RunUntil(() => contributions.GetComponentsInChildren<FamilyMemberListItemContext>().Length == FamilyManager.GetFamily().members.Count, 10), "no member rows");
			Assert.Equal(new[] { "99", "0" }, contributions.GetComponentsInChildren<FamilyMemberListItemContext>().Select(r => Game.Field<Text>(r, "_contribution").text));
			contributions.OnClickBack();
			// the player's energy use adds the box's last one, which no push tells of
			panel.OnClickBack();
			Assert.Equal(ErrorCode.None, Game.Refused(new Packet.SingleModeStageEnter(1, 1, 1, new List<string>())));
			Game.Appeared<MainMenuPanel>().OnClickFamily();
			panel = Game.Appeared<FamilyPanel>();
			Assert.True(Game.RunUntil(() => Game.Field<Text>(panel, "_familyBoxCnt").text == "100/100", 10), "box not full");
			Assert.True(Game.Field<GameObject>(panel, "_familyBoxRewardGetBtnObj").activeSelf);

			Game.Field<SolnetiaInputField>(panel, "_inputChat").text = "Hello family";
			panel.OnClickSendChat();
			Assert.True(Game.RunUntil(() => FamilyManager.GetLastChatElem().msg == "Hello family", 10), "message not sent");
			Game.RestartServer(kept);
			Game.LogInAgain();
			List<string> got = null;
			new Packet.FamilyGetMsg("fam-open").Send(r => got = r.newMsgList);
			Assert.True(Game.RunUntil(() => got != null, 10), "no chat got");
			Assert.Contains(got, m => JsonMapper.Deserialize<CFamilyTalkElement>(m).msg == "Hello family");

			panel.OnClickLeave();
			Confirm();
			Assert.True(Game.RunUntil(() => GameData.Account.fId == null, 10), "not left");
			Assert.Null(FamilyManager.GetFamily());

			panel.OnClickSearchRegion();
			var regions = Game.Field<ListItemSource>(Game.Appeared<FamilyRegionSelectPanel>(), "items");
			Assert.Equal(3, regions.Count);
			var region = (FamilyRegionListItemContext.DataPrototype)regions[2];
			region.onSelect(region.regionIdx);
			Closed<FamilyRegionSelectPanel>();
			Game.Field<InputField>(panel, "_inputSearchFamilyName").text = "Roses";
			Game.Field<Toggle>(panel, "_toggleSearchPublic").isOn = true;
			panel.OnClickSearchFamily();
			Assert.True(Game.RunUntil(() => families.Count == 1 && ((FamilyListItemContext.DataPrototype)families[0]).family.name == "Roses", 10), "search not shown");
			Assert.Equal(1, ((FamilyListItemContext.DataPrototype)families[0]).family.regionIdx);

			Game.Field<FamilyTabBtnItemContext[]>(panel, "_tabBtns")[1].data.onClick();
			Game.Field<InputField>(panel, "_inputCreateFamilyName").text = "Lilies";
			panel.OnClickSelectSymbol();
			FamilySymbolSelectPanel symbols = Game.Appeared<FamilySymbolSelectPanel>();
			Assert.True(Game.RunUntil(() => symbols.GetComponentsInChildren<FamilySymbolListItemContext>().Length == 1, 10), "no symbol row");
			symbols.GetComponentsInChildren<FamilySymbolListItemContext>()[0].OnClick();
			Closed<FamilySymbolSelectPanel>();
			panel.OnClickCreateRegion();
			region = (FamilyRegionListItemContext.DataPrototype)Game.Field<ListItemSource>(Game.Appeared<FamilyRegionSelectPanel>(), "items")[0];
			region.onSelect(region.regionIdx);
			Closed<FamilyRegionSelectPanel>();
			int money = GameData.Account.money;
			panel.OnClickCreateFamily();
			Confirm();
			Assert.True(Game.RunUntil(() => GameData.Account.fId != null, 10), "not created");
			Assert.Equal("Lilies", FamilyManager.GetFamily().name);
			Assert.Equal("family_symbol_01", FamilyManager.GetFamily().selectedSymbolName);
			Assert.Equal(money - 1000, GameData.Account.money);
			Assert.Equal(CFamily.FamilyAuthType.represent, FamilyManager.GetFamilyMemberAuthTypeById(GameData.Account.id));
			// its info's join approval lists the players asking to join
			panel.OnClickShowFamilyInfo();
			Game.Appeared<FamilyDetailPanel>().OnClickJoinAcept();
			Assert.Equal(3, Game.Field<ListItemSource>(Game.Appeared<FamilyJoinAceptPanel>(), "items").Count);
		}
	
		// another member's boast in the family chat is celebrated from its row: FamilySendCelebrate sent, its reward given
		[Fact]
		public void AMembersBoastIsCelebratedFromItsChatRow()
		{
			Game.Enter();
			Game.server.TcpPush("SFamilyJoinMemberAccept", new Newtonsoft.Json.Linq.JObject { ["familyId"] = "f1" });
			Assert.True(Game.RunUntil(() => FamilyManager.GetFamily() != null, 10), "family info not got");
			string other = "local:" + Guid.NewGuid().ToString("N");
			Game.server.TcpPush("SFamilyJoinMember", Newtonsoft.Json.Linq.JObject.FromObject(new { newMember = new { aId = other }, detailInfo = new { id = other, name = "Bo", authType = "member" } }));
			Assert.True(Game.RunUntil(() => FamilyManager.GetFamilyMemberById(other) != null, 10), "member not joined");
			// the boast as FamilyGetMsg's reply adds it
			var boast = new CFamilyBoastElement { type = BoastType.pictorial, celebrateIds = new List<string>(), pUrl = Game.apiUrl + "/none.png" };
			FamilyManager.AddChatElem(new CFamilyTalkElement(CFamilyTalkElement.FamilyTalkElementType.Boast, JsonMapper.Serialize(boast), other));

			UI.Appear<FamilyPanel>();
			var chat = Game.Field<ListItemSource>(Game.Appeared<FamilyPanel>(), "_chatItems");
			Assert.True(Game.RunUntil(() => chat.Count == 1, 10), "boast not in the chat");
			var row = ObjectPool.Spawn("Prefab/UIListItem/FamilyTalkListItemContext").GetComponent<FamilyTalkListItemContext>();
			chat.FillContext(0, row);
			row.OnClickCelebrate();
			int money = GameData.Account.money;
			int sent = Game.server.HttpReceived("/api/FamilySendCelebrate");
			Game.Appeared<CelebratePictorialPanel>().OnClickCelebrate();
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.Equal(sent + 1, Game.server.HttpReceived("/api/FamilySendCelebrate"));
			Assert.Equal(money + Def.familyDefinition.celebrateReward[BoastType.pictorial].GetAmount(), GameData.Account.money);
			// the same boast celebrated again: refused
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.FamilySendCelebrate("f1", BoastType.pictorial, other)));
			// the celebration comes back in the family's chat, counted on the boast
			bool got = false;
			FamilyManager.RecieveChatList(() => got = true);
			Assert.True(Game.RunUntil(() => got, 10), "no chat got");
			Assert.Equal(new[] { GameData.Account.id }, JsonMapper.Deserialize<CFamilyBoastElement>(FamilyManager.GetChatList().Find(e => e.type == CFamilyTalkElement.FamilyTalkElementType.Boast && e.sender == other).msg).celebrateIds);
			// a boast of one no longer in the family: its row is filled and its celebrate opens the celebrate panel
			SimpleRewardGetPanel reward = Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(Game.RunUntil(() => Game.Field<GameObject>(reward, "_clickAreaClose").activeSelf, 10), "reward panel stays locked");
			reward.OnClickBack();
			FamilyPanel panel = Game.Appeared<FamilyPanel>();
			FamilyManager.AddChatElem(new CFamilyTalkElement(CFamilyTalkElement.FamilyTalkElementType.Boast, JsonMapper.Serialize(boast), "local:gone"));
			Game.Field<FamilyTabBtnItemContext[]>(panel, "_tabBtns")[0].OnClick();
			Func<int> gone = () => Enumerable.Range(0, chat.Count).FirstOrDefault(i => ((FamilyTalkListItemContext.DataPrototype)chat[i]).talkElem.sender == "local:gone");
			Assert.True(Game.RunUntil(() => gone() > 0, 10), "gone member's boast not in the chat");
			var goneRow = ObjectPool.Spawn("Prefab/UIListItem/FamilyTalkListItemContext").GetComponent<FamilyTalkListItemContext>();
			chat.FillContext(gone(), goneRow);
			goneRow.OnClickCelebrate();
			Game.Appeared<CelebratePictorialPanel>();
		}

		// a full family refuses a join; its info is the kept family's (name, members)
		[Fact]
		public void AFullFamilyRefusesAJoin()
		{
			Game.Enter();
			CFamily family = null;
			new Packet.FamilyInfoGet("fam-roses").Send(r => family = r.family);
			Assert.True(Game.RunUntil(() => family != null, 10), "no family info");
			Assert.Equal("Roses", family.name);
			Assert.Equal(Def.familyDefinition.maxMemberCnt, family.memberCnt);
			Assert.Equal((ErrorCode)100, Game.Refused(new Packet.FamilyJoin("fam-roses")));
		}

		// a player in no family asks to join the family the player made, until accepted as its member or declined
		[Fact]
		public void APlayerAsksToJoinTheFamilyThePlayerMade()
		{
			Game.Enter();
			CFamily family = null;
			new Packet.FamilyCreate("Lilies", true, 0, "family_symbol_01").Send(r => family = r.newfamily);
			Assert.True(Game.RunUntil(() => family != null, 10), "not created");
			List<CFriend> asking = null;
			new Packet.FamilyJoinRequestListGet(family._id).Send(r => asking = r.rList);
			Assert.True(Game.RunUntil(() => asking != null, 10), "no requests");
			Assert.Equal(new[] { "Lily", "Mina", "Jun" }, asking.Select(f => f.name));

			Assert.Equal(ErrorCode.None, Game.Refused(new Packet.FamilyJoinAccept(family._id, asking[0].id, true)));
			asking = null;
			new Packet.FamilyJoinRequestListGet(family._id).Send(r => asking = r.rList);
			Assert.True(Game.RunUntil(() => asking != null, 10), "no requests");
			Assert.Equal(new[] { "Mina", "Jun" }, asking.Select(f => f.name));

			Assert.Equal(ErrorCode.None, Game.Refused(new Packet.FamilyJoinAccept(family._id, asking[0].id, false)));
			asking = null;
			new Packet.FamilyJoinRequestListGet(family._id).Send(r => asking = r.rList);
			Assert.True(Game.RunUntil(() => asking != null, 10), "no requests");
			Assert.Equal(new[] { "Jun" }, asking.Select(f => f.name));
		}

		// a stage clear's progress, carried in its reply's envelope, lights the main menu's mission badge and opens the panel on the daily tab holding its reward;
		// receive-all gets it, applies it, and the daily mission is then completed for the day; the grow mission's exp then
		// levels the player up, and the level-up dialog lists the stock unlocked at the new level; closed, the level-up mission
		// is claimed once; the level-up's energy is kept
		[Fact]
		public void MissionRewardsAreReceivedAllAndApplied()
		{
			MainMenuPanel menu = Game.MainMenu();
			GameObject badge = menu.transform.Find("UIArea/missionBtn/alarm").gameObject;
			Assert.False(badge.activeSelf);
			bool cleared = false;
			new Packet.SingleModeStageClear(1, 1, 1, 3, null).Send(r => cleared = true);
			Assert.True(Game.RunUntil(() => cleared, 10), "not cleared");
			menu.OnClickMission();
			MissionPanel panel = Game.Appeared<MissionPanel>();
			Assert.Equal(0, Game.Field<int>(panel, "currentTab"));
			Assert.True(Game.Field<Button>(panel, "_btnReceiveAll").interactable);
			// back on the main menu, its mission badge counts the reward
			panel.OnClickBack();
			Assert.True(Game.RunUntil(() => badge.activeSelf, 10), "the main menu's mission badge unlit");
			menu.OnClickMission();
			panel = Game.Appeared<MissionPanel>();
			int money = GameData.Account.money;
			int available = GameData.MissionInfo.GetAvailableMissionRewardCnt();

			Game.Field<Button>(panel, "_btnReceiveAll").onClick.Invoke();
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(Game.RunUntil(() => GameData.Account.money == money + 100, 10), "reward not applied");
			Assert.Equal(MissionState.Completed, GameData.MissionInfo.GetMissionState("daily_01").state);
			Assert.Equal(available - 1, GameData.MissionInfo.GetAvailableMissionRewardCnt());
			// nothing left to receive: refused
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.MissionRewardGetAll(CMissionDefinition.MissionTabType.daily)));
			panel.OnClickTabEditor(1);
			// the grow tab shows its own rows only
			Assert.All(panel.GetComponentsInChildren<MissionListItemContext>(), r => Assert.Equal(CMissionDefinition.MissionTabType.grow, Def.missionDefinition.missions[r.Data.missionKey].tab));
			Game.Field<Button>(panel.GetComponentsInChildren<MissionListItemContext>().First(r => r.Data.missionKey == "grow_01"), "_receiveBtn").onClick.Invoke();
			LevelupDialog levelup = Game.Appeared<LevelupDialog>(20f);
			Assert.Equal(2, GameData.Account.GetLev());
			Assert.Equal(new[] { "w_lb_02" }, levelup.GetComponentsInChildren<DressRoomStockListItemContext>().Select(r => r.data.GetStockId()));
			// the level reached, carried in the claim's answer, is the level-up mission's progress: closed, claimed once
			levelup.OnClickBack();
			Closed<LevelupDialog>();
			Assert.Equal(MissionState.Receivable, GameData.MissionInfo.GetMissionState("grow_levelUp").state);
			Assert.Equal(ErrorCode.None, Game.Refused(new Packet.MissionRewardGet("grow_levelUp")));
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.MissionRewardGet("grow_levelUp")));
			// the energy the level-up gave is kept for the next log-in
			int energy = GameData.Account.energy.UpdateValueLastUpdateTime().value;
			Game.LogInAgain();
			Assert.Equal(energy, GameData.Account.energy.UpdateValueLastUpdateTime().value);
		}

		// a mission's claim is refused before its progress reaches the phase; once claimed it stays claimed at the next
		// log-in and is refused again
		[Fact]
		public void AMissionIsClaimedOnceWhenAchieved()
		{
			Game.Enter();
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.MissionRewardGet("grow_01")));
			Packet.MissionRewardGet.ReceiveData claimed = null;
			new Packet.SingleModeStageClear(1, 1, 1, 3, null).Send(r => new Packet.MissionRewardGet("grow_01").Send(got => claimed = got));
			Assert.True(Game.RunUntil(() => claimed != null, 10), "not claimed");
			Assert.Equal(100, claimed.rewards[0].GetPureAmount());

			Game.LogInAgain();
			Assert.Equal(MissionState.Completed, GameData.MissionInfo.GetMissionState("grow_01").state);
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.MissionRewardGet("grow_01")));
		}

		// the ranking lists the kept players and the player by total score, the best first in her clothes, with the
		// player's own rank; a ranker of both genders shows her male character's clothes, one without shows none; the friends
		// tab lists the player alone (no friends yet), first
		[Fact]
		public void RankingListsThePlayersByScoreWithMyRank()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			UI.Appear<RankingPanel>();
			RankingPanel panel = Game.Appeared<RankingPanel>();
			var rankers = Game.Field<ListItemSource>(panel, "_rankingItems");
			Button showClothes = Game.Field<Button>(panel, "_btnShowClothes");
			Func<bool> shown = () => showClothes.gameObject.activeSelf && !Game.Field<bool>(panel, "lockUI");
			Assert.True(Game.RunUntil(() => rankers.Count == 5 && shown(), 10), "rankers not shown");
			var rows = Enumerable.Range(0, rankers.Count).Select(i => (RankingListItemContext.DataPrototype)rankers[i]).ToList();
			Assert.Equal("Rose", rows[0].name);
			Assert.Equal(rows.OrderByDescending(r => r.score).Select(r => r.name), rows.Select(r => r.name));
			int mine = rows.FindIndex(r => r.accountId == GameData.Account.id) + 1;
			Assert.Equal(string.Format(ST.Get("formatMyRanking"), mine), Game.Field<Text>(panel, "_textMyRanking").text);
			Assert.Equal(new[] { "w_hr_02", "w_ub_02", "w_lb_02", "w_ft_02" }, Clothes(panel));

			panel.OnClickChangeGender();
			Assert.Equal(ST.Get("notExistsMaleCharacter"), Game.Field<Text>(panel, "_textNotExists").text);
			panel.OnClickRankingItem(rows.FindIndex(r => r.name == "Lily"));
			Assert.True(Game.RunUntil(shown, 10), "Lily not shown");
			panel.OnClickChangeGender();
			Assert.True(Game.RunUntil(() => shown() && Game.Field<Gender>(panel, "currentGender") == Gender.m, 10), "Lily's male character not shown");
			Assert.Equal(new[] { "m_hr_01", "m_ub_01", "m_lb_01", "m_ft_01" }, Clothes(panel));

			panel.OnClickAllFriendType(1);
			Assert.True(Game.RunUntil(() => rankers.Count == 1 && shown(), 10), "friends not shown");
			Assert.Equal(GameData.Account.id, ((RankingListItemContext.DataPrototype)rankers[0]).accountId);
			Assert.Equal(string.Format(ST.Get("formatMyRanking"), 1), Game.Field<Text>(panel, "_textMyRanking").text);
		}

		// the clothes the ranking's show-clothes lists, the list then closed
		static string[] Clothes(RankingPanel panel)
		{
			panel.OnClickShowClothes();
			var clothes = Game.Field<ListItemSource>(Game.Appeared<CostumeViewDialog>(), "items");
			string[] ids = Enumerable.Range(0, clothes.Count).Select(i => ((ShopListItemContext.DataPrototype)clothes[i]).stockId).ToArray();
			Game.Top<CostumeViewDialog>().OnClickBack();
			Game.Appeared<RankingPanel>();
			return ids;
		}

		// the event list shows the running attendance event; its board receives today's slot once (EventRewardGet),
		// the reward applied and the board closed for the day
		[Fact]
		public void AttendanceEventFromTheEventListGivesTodaysRewardOnce()
		{
			Game.Enter();
			OpenFromEventList("attend_01");
			AttendEventDialog board = Game.Appeared<AttendEventDialog>();
			Assert.Equal(7, Game.Field<ListItemSource>(board, "_items").Count);
			Assert.True(board._receiveBtn.interactable);
			int money = GameData.Account.money;
			int sent = Game.server.HttpReceived("/api/EventRewardGet");

			board.OnClickReceive();
			Assert.NotEmpty(Game.Appeared<SimpleRewardGetPanel>().GetComponentsInChildren<RewardListItemContext>());
			Assert.True(Game.RunUntil(() => GameData.Account.money == money + 100, 10), "reward not applied");
			Assert.Equal(1, GameData.EventInfo.GetCurrentEventAttendInfo().cnt);
			Assert.False(GameData.EventInfo.IsAttendEventReceivable());
			Assert.False(board._receiveBtn.interactable);
			board.OnClickReceive();
			Game.RunUntil(() => false, 0.3f);
			Assert.Equal(sent + 1, Game.server.HttpReceived("/api/EventRewardGet"));

			// of the server's attendance entries, the newest is the current one
			var info = new CEventInfo();
			info.UpdateEventInfo(new List<SEventInfo> {
				new SEventInfo { id = "5a4a2b000000000000000000", type = QuizEventType.attend, eventId = "attend_00", cnt = "9", lastRecvDtm = Util.SyncUtcNow },
				new SEventInfo { id = "5a6c5f800000000000000000", type = QuizEventType.attend, eventId = "attend_01", cnt = "1", lastRecvDtm = Util.SyncUtcNow } });
			Assert.Equal("attend_01", info.GetCurrentEventAttendInfo().eventId);
		}

		// the login-reward event's promotion, from its banner, gives the first day's reward once (EventRewardGet);
		// so does the start event, its first day a costume of a set
		[Fact]
		public void LoginEventFromItsBannerGivesTheDaysReward()
		{
			Game.Enter();
			OpenFromEventList("login_01");
			EventPopupPanel popup = Opened<EventPopupPanel>();
			Assert.True(GameData.EventInfo.IsEventRewardReceivable("login_01"));
			int money = GameData.Account.money;

			popup.OnClickReward();
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(Game.RunUntil(() => GameData.Account.money == money + 100, 10), "reward not applied");
			Assert.Equal(1, GameData.EventInfo.GetLoginEventInfo("login_01").cnt);
			// the day's reward is taken
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.EventRewardGet(QuizEventType.login, "login_01")));
			// the new player's start event gives its first day, a costume of the set its id names before "(", once a day too
			Packet.EventRewardGet.ReceiveData start = null;
			new Packet.EventRewardGet(QuizEventType.login, "newStartReward").Send(r => start = r);
			Assert.True(Game.RunUntil(() => start != null, 10), "start event's reward not given");
			string costume = start.rewards[0].GetCostumeId();
			Assert.Contains(costume, Def.costumeDefinition.setList[costume.Substring(0, costume.LastIndexOf("("))].costumeIds);
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.EventRewardGet(QuizEventType.login, "newStartReward")));
		}

		// the gem-fever event shows today's fever and refuses the gem reward before enough gems are spent
		[Fact]
		public void GemFeverEventRefusesItsRewardBeforeGemsAreSpent()
		{
			Game.Enter();
			OpenFromEventList("fever_01");
			BrandNewSetEventPanel panel = Opened<BrandNewSetEventPanel>();
			Assert.Equal("Gem fever", Game.Field<Text>(panel, "_eventTitle").text);
			Assert.Equal("Materials x2", Game.Field<Text>(panel, "_feverTypeDesc").text);
			Assert.False(Game.Field<Button>(panel, "_btnGetGachaTicket").interactable);
			NothingSent("BrandNewSetEventRewardGet", () => panel.OnClickGetGachaTicket());
		}

		// the gems spent while the gem-fever event runs are counted; the panel asks them again when the shop it opened
		// closes, so its gauge is filled and the reward they reach is given once in the session they were spent; both are kept
		// for the next log-in, and the usage asked again is the kept one
		[Fact]
		public void GemFeverCountsTheGemsSpentAndGivesItsRewardOnce()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			int tickets = GameData.Account.gachaTicket;
			OpenFromEventList("fever_01");
			BrandNewSetEventPanel panel = Opened<BrandNewSetEventPanel>();
			panel.OnClickGoToShop();
			SpecialBoxPanel shop = Game.Appeared<SpecialBoxPanel>(20f);
			int bought = 0;
			for (int i = 0; i < 11; i++)
				new Packet.ShopItemPurchase("shopItems", "money1").Send(r => bought++);
			Assert.True(Game.RunUntil(() => bought == 11, 10), "money not bought");
			shop.OnClickBack();
			Assert.True(Game.RunUntil(() => Game.Field<Button>(panel, "_btnGetGachaTicket").interactable, 10), "gauge not filled");
			Assert.Equal(1f, Game.Field<Slider>(panel, "_sliderDiaUsage").value);
			panel.OnClickGetGachaTicket();
			Assert.True(Game.RunUntil(() => GameData.Account.gachaTicket == tickets + 1, 10), "no fever reward");
			Assert.Equal(110, GameData.Account.accmGemUsageInfo.GetAmt());
			NothingSent("BrandNewSetEventRewardGet", () => panel.OnClickGetGachaTicket());

			Game.LogInAgain();
			bool updated = false;
			new Packet.AccmGemUsageUpdate().Send(r => updated = true);
			Assert.True(Game.RunUntil(() => updated, 10), "no gem usage");
			Assert.Equal(110, GameData.Account.accmGemUsageInfo.GetAmt());
			Assert.Equal(1, GameData.Account.accmGemUsageInfo.GetRewardCnt());
			Assert.Equal((ErrorCode)100, Game.Refused(new Packet.BrandNewSetEventRewardGet("fever_01")));
		}

		// a couple show uses a ticket, each npc once a day; its clear adds the points of the score, once a show;
		// the shop's costume takes more points than one show gives
		[Fact]
		public void CoupleShowGivesItsPointsOnceAShow()
		{
			Game.Enter();
			Assert.Equal(ErrorCode.None, Game.Refused(new Packet.CoupleEventEnter("couple_01", "couple_m01")));
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.CoupleEventEnter("couple_01", "couple_m01")));
			Assert.Equal(ErrorCode.None, Game.Refused(new Packet.CoupleEventClear("couple_01", 3)));
			Assert.Equal(3, GameData.EventInfo.GetCurrentCoupleEventInfo("couple_01").cnt);
			Assert.Equal(2, GameData.EventInfo.GetCurrentCoupleEventInfo("couple_01").GetTicket());
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.CoupleEventClear("couple_01", 3)));
			Assert.Equal((ErrorCode)100, Game.Refused(new Packet.EventItemPurchase(new List<string> { "w_ft_02" }, "couple_01")));
		}

		// the drop event shows its token prices and the day's combines, and refuses a box without the tokens for it
		[Fact]
		public void DropEventRefusesABoxWithoutItsTokens()
		{
			Game.Enter();
			OpenFromEventList("drop_01");
			DropEventMainPanel panel = Opened<DropEventMainPanel>();
			Assert.Equal("x 2", Game.Field<Text>(panel, "_labelPurchaseTokenCnt2").text);
			Assert.Equal("3/3", Game.Field<Text>(panel, "_labelRemainCombCnt").text);
			Assert.Equal("-10", Game.Field<Text>(panel, "_labelCombCost").text);
			NothingSent("DropEventBoxPurchase", () => panel.OnClickPurchase(0));
		}

		// the tokens ten stage clears drop are combined into a box token, which buys the first box's costume once
		[Fact]
		public void DroppedTokensCombineIntoABox()
		{
			Game.Enter();
			Assert.Equal(ErrorCode.None, Game.Refused(new Packet.SingleModeStageClear(1, 1, 1, 3, null)));
			for (int i = 0; i < 9; i++)
				Assert.Equal(ErrorCode.None, Game.Refused(new Packet.SingleModeStageAutoClear(1, 1, 1, 1)));
			Assert.Equal(ErrorCode.None, Game.Refused(new Packet.EventTokenCombine("drop_01", "boxToken")));
			Assert.Equal(0, GameData.EventInfo.GetCurrentDropEventInfo("drop_01").GetTokenCnt("dropToken"));
			Assert.Equal(ErrorCode.None, Game.Refused(new Packet.DropEventBoxPurchase("drop_01", 0)));
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.DropEventBoxPurchase("drop_01", 0)));
		}

		// the couple show offers a partner of the other gender with the day's tickets; the partner list picks another
		[Fact]
		public void CoupleEventOffersAPartnerOfTheOtherGender()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			OpenFromEventList("couple_01");
			CoupleFashionShowEventMainPanel panel = Opened<CoupleFashionShowEventMainPanel>();
			Assert.Equal("Couple show", Game.Field<Text>(panel, "_labelTitle").text);
			Assert.Equal("3", Game.Field<Text>(panel, "_ticketCntText").text);
			panel.OnClickChangeNpc();
			NpcListItemContext[] partners = Game.Appeared<PartnerChangeDialog>().GetComponentsInChildren<NpcListItemContext>();
			Assert.Equal(2, partners.Length);
			partners.Single(p => p.data.npc.id == "npc01").OnClick();
			Assert.Same(panel, Game.Appeared<CoupleFashionShowEventMainPanel>());
			Assert.Equal(ST.GetNpcName("npc01"), Game.Field<Text>(panel, "_npcName").text);
		}

		// the couple show, started with a ticket, plays without Skip to its result: CoupleEventClear and the reward
		[Fact]
		public void CoupleShowPlaysToItsResult()
		{
			Game.MainMenu();
			OpenFromEventList("couple_01");
			CoupleFashionShowEventMainPanel panel = Opened<CoupleFashionShowEventMainPanel>();
			Assert.True(Game.RunUntil(() => Game.Field<AvatarContext>(panel, "_avatarContext").GetAvatar(0) != null, 20), "no avatar");
			int clears = Game.server.HttpReceived("/api/CoupleEventClear");
			panel.OnClickStart();
			Opened<CoupleFashionshowEventPlayPanel>();
			Assert.True(Game.RunUntil(() => Game.server.HttpReceived("/api/CoupleEventClear") == clears + 1 && Game.Top<SimpleRewardGetPanel>() != null, 90), "no result");
		}

		// the survey takes one answer a question (none: refused), sends them and gives its reward; the event is then done
		[Fact]
		public void ResearchSurveySendsItsAnswersAndGivesItsReward()
		{
			Game.Enter();
			// no reward before the answers
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.EventRewardGet(QuizEventType.research, "cbtResearch")));
			OpenFromEventList("cbtResearch");
			CbtResearchDialog dialog = Game.Appeared<CbtResearchDialog>();
			var answers = Game.Field<ListItemSource>(dialog, "_items");
			Assert.Equal(3, answers.Count);
			dialog.OnClickNext();
			Confirm();
			OfferTests.Row<ResearchAnswerListItemContext>(answers, 0).OnClick();
			dialog.OnClickNext();
			Assert.Equal(2, answers.Count);
			OfferTests.Row<ResearchAnswerListItemContext>(answers, 1).OnClick();
			int money = GameData.Account.money;
			int sent = Game.server.HttpReceived("/api/ResearchAnswerSend");

			dialog.OnClickComplete();
			Closed<CbtResearchDialog>();
			Assert.Equal(money + 100, GameData.Account.money);
			Assert.True(GameData.EventInfo.IsCompleted(QuizEventType.research, "cbtResearch"));
			Assert.Equal(sent + 1, Game.server.HttpReceived("/api/ResearchAnswerSend"));
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.EventRewardGet(QuizEventType.research, "cbtResearch")));
		}

		// a daily mission's shortcut opens the screen where it is done (stageClear: the world tour)
		[Fact]
		public void MissionShortcutOpensTheWorldTour()
		{
			Game.Enter();
			UI.Appear<MissionPanel>(p => p.Init());
			MissionPanel panel = Game.Appeared<MissionPanel>();
			panel.OnClickTabEditor(0);
			var daily = Game.Field<ListItemSource>(panel, "_dailyMissions");
			Assert.Equal(1, daily.Count);

			Game.Field<Button>(OfferTests.Row<MissionListItemContext>(daily, 0), "_goBtn").onClick.Invoke();
			Opened<SingleModePanel>();
		}

		// the main menu's collection button opens the collection, listing the player's gender's group with its sets done; a tap opens the group
		[Fact]
		public void CollectionListsAGroupAndOpensIt()
		{
			Game.MainMenu()._collectionBtn.onClick.Invoke();
			var groups = Game.Appeared<CollectionPanel>().items;
			Assert.Equal(1, groups.Count);
			var group = OfferTests.Row<CollectionGroupItemContext>(groups, 0);
			Assert.Equal("Basics", Game.Field<Text>(group, "_name").text);
			Assert.Equal("1/2", Game.Field<Text>(group, "_progress").text);

			group.OnClick();
			Opened<CollectionViewPanel>();
		}

		// the quiz event shows its boxes' token prices and the day's tickets, refuses a box without the tokens for it,
		// and its contest quiz counts an answer
		[Fact]
		public void QuizEventRefusesABoxWithoutItsTokens()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			OpenFromEventList("quiz_01");
			QuizEventMainPanel panel = Opened<QuizEventMainPanel>();
			Assert.Equal("x 10", Game.Field<Text>(panel, "_labelPurchaseTokenCnt1").text);
			Assert.Equal("3", Game.Field<Text>(panel, "_ticketCntText").text);
			NothingSent("QuizEventBoxPurchase", () => panel.OnClickPurchase(0));

			// the contest quiz: the two looks walk in, and an answer uses a ticket and gives the points of a right or wrong answer
			panel.OnClickStart();
			QuizEventContestPanel quiz = Opened<QuizEventContestPanel>();
			var choice = Game.Field<ContestTasteCatchChoiceAnswerObj>(quiz, "_choiceAnswerObj");
			Assert.True(Game.RunUntil(() => Game.Field<bool>(choice, "dragAvailable"), 20), "the looks not posed");
			choice.OnClickLeft();
			Assert.True(Game.RunUntil(() => GameData.EventInfo.GetCurrentQuizEventInfo("quiz_01").GetTicket() == 2, 10), "no ticket used");
			var rewards = Def.eventDefinition.quizRewards["quiz_01"];
			Assert.Equal(Game.Field<bool>(quiz, "leftWin") ? rewards.successGetPt : rewards.failGetPt, GameData.EventInfo.GetCurrentQuizEventInfo("quiz_01").cnt);
		}

		// the enquete shows two looks at a time, the one not picked replaced by the next; after the eighth look
		// the last pick is sent (EnqueteSelect) and the main panel then waits for the result (or offers it, out of playing time)
		[Fact]
		public void EnqueteSendsTheLookPickedLast()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			UI.Appear<EnqueteMainPanel>();
			Opened<EnqueteMainPanel>().OnClickStart();
			EnqueteSelectPanel select = Opened<EnqueteSelectPanel>();
			var choice = Game.Field<ContestTasteCatchChoiceAnswerObj>(select, "_choiceAnswerObj");
			Text step = Game.Field<Text>(select, "_stepText");
			Func<int, bool> offered = n => Game.RunUntil(() => step.text == n + "/7" && Game.Field<bool>(choice, "dragAvailable"), 10);
			int sent = Game.server.HttpReceived("/api/EnqueteSelect");
			// the left look kept six times (looks 2..7 come in on the right), then the right one, look 7, picked
			for (int i = 1; i < 7; i++)
			{
				Assert.True(offered(i), "look " + i + " not offered");
				choice.OnClickLeft();
			}
			Assert.True(offered(7), "last look not offered");
			choice.OnClickRight();
			Assert.True(Sent("EnqueteSelect", sent), "no EnqueteSelect");
			Assert.Equal(7, GameData.Account.selectedEnqueteIdx);

			select.OnClickFinishClose();
			Text helper = Game.Field<Text>(Opened<EnqueteMainPanel>(), "_ellyHelperText");
			// its results are out in the hours outside the definition's playing time (e.g. the first hour of the day)
			string wait = Def.enqueteDefinition.IsEnquetePlayingTime() ? "EnqueteHelp_WaitResult" : "EnqueteHelp_CanReceiveReward";
			Assert.True(Game.RunUntil(() => helper.text == ST.Get(wait), 10), "not waiting for the result: " + helper.text);
		}

		// one pick a day, ranked by the day's votes; the reward of its rank is given once, when the day's vote has closed
		[Fact]
		public void EnqueteRanksThePickAndGivesItsRewardOnce()
		{
			Game.Enter();
			// in the start clock's hour (the game's clock synced by an answer) the survey is open to a pick
			Game.ClockAt(Def.enqueteDefinition.startClock);
			Assert.Equal(ErrorCode.None, Game.Refused(new Packet.EnqueteResultGet()));
			Assert.Equal(EnqueteState.CanJoin, Def.enqueteDefinition.GetEnqueteState());
			Game.ClockAt(Def.enqueteDefinition.startClock + 1);
			Assert.Equal(ErrorCode.None, Game.Refused(new Packet.EnqueteSelect(3)));
			Assert.Equal((ErrorCode)100, Game.Refused(new Packet.EnqueteSelect(4)));
			Dictionary<int, int> ranks = null;
			new Packet.EnqueteResultGet().Send(r => ranks = r.rankMap);
			Assert.True(Game.RunUntil(() => ranks != null, 10), "no result");
			Assert.Equal(1, ranks[3]);
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.EnqueteRewardGet(RewardType.money)));
			Game.ClockAt(Def.enqueteDefinition.endClock);
			CReward reward = null;
			new Packet.EnqueteRewardGet(RewardType.money).Send(r => reward = r.reward);
			Assert.True(Game.RunUntil(() => reward != null, 10), "no reward");
			Assert.Equal(Def.enqueteDefinition.reward[0].rewards[0].GetAmount(), reward.GetAmount());
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.EnqueteRewardGet(RewardType.money)));
		}
}
}
