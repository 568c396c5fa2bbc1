using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Seltaria.Tests
{
	// J34 family, J36 missions, J37 ranking, J38 collection, J39-J42 events: each through its panel's own handlers.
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

		static bool Sent(string packet, int before)
		{
			return Game.RunUntil(() => Game.server.HttpReceived("/api/" + packet) > before, 10);
		}

		// J34: the recommended family is joined from its detail panel and left again (the account's fId follows);
		// a search by region finds families; a family is created from the create tab at its price
		[Fact]
		public void FamilyIsJoinedLeftSearchedAndCreated()
		{
			Game.Enter();
			int recommended = Game.server.HttpReceived("/api/FamilyRecommandListGet");
			UI.Appear<FamilyPanel>();
			FamilyPanel panel = Game.Appeared<FamilyPanel>();
			var families = Game.Field<ListItemSource>(panel, "_recommandFamilyItems");
			Assert.True(Game.RunUntil(() => families.Count == 1, 10), "recommended list not shown");
			Assert.True(Game.server.HttpReceived("/api/FamilyRecommandListGet") > recommended);

			var row = (FamilyListItemContext.DataPrototype)families[0];
			row.onClick(row.index);
			FamilyDetailPanel detail = Game.Appeared<FamilyDetailPanel>();
			detail.OnClickJoin();
			Assert.True(Game.RunUntil(() => GameData.Account.fId == "fam-open" && Game.Top<FamilyPanel>() != null, 10), "not joined");
			Assert.Equal("fam-open", FamilyManager.GetFamily()._id);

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
			var symbols = Game.Field<ListItemSource>(Game.Appeared<FamilySymbolSelectPanel>(), "items");
			var symbol = (FamilySymbolListItemContext.DataPrototype)symbols[0];
			symbol.onSelect(symbol.symbolName, null);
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
		}
	
		// J36: progress from the server (MissionUpdate) opens the panel on the tab holding a reward;
		// receive-all gets it, applies it, and the mission is then completed
		[Fact]
		public void MissionRewardsAreReceivedAllAndApplied()
		{
			Game.Enter();
			bool updated = false;
			new Packet.MissionUpdate().Send(r => updated = true);
			Assert.True(Game.RunUntil(() => updated, 10), "no MissionUpdate");
			UI.Appear<MissionPanel>(p => p.Init());
			MissionPanel panel = Game.Appeared<MissionPanel>();
			Assert.Equal(1, Game.Field<int>(panel, "currentTab"));
			Assert.True(Game.Field<Button>(panel, "_btnReceiveAll").interactable);
			int money = GameData.Account.money;

			panel.OnClickReceiveAll();
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(Game.RunUntil(() => GameData.Account.money == money + 100, 10), "reward not applied");
			Assert.Equal(MissionState.Completed, GameData.MissionInfo.GetMissionState("grow_01").state);
			Assert.Equal(0, GameData.MissionInfo.GetAvailableMissionRewardCnt());
			// nothing left to receive: refused
			ErrorCode refused = ErrorCode.None;
			new Packet.MissionRewardGetAll(CMissionDefinition.MissionTabType.grow).Send(r => { }, (ec, em) => { refused = ec; return true; });
			Assert.True(Game.RunUntil(() => refused == ErrorCode.RewardNotExist, 10), "received twice");
		}

		// J37: the ranking asked on open lists the ranker, shows my rank (none) and the first ranker in her clothes;
		// show-clothes lists what she wears
		[Fact]
		public void RankingListsRankersAndShowsARankersClothes()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			int asked = Game.server.HttpReceived("/api/RankingGet");
			UI.Appear<RankingPanel>();
			RankingPanel panel = Game.Appeared<RankingPanel>();
			var rankers = Game.Field<ListItemSource>(panel, "_rankingItems");
			Button showClothes = Game.Field<Button>(panel, "_btnShowClothes");
			Assert.True(Game.RunUntil(() => rankers.Count == 1 && showClothes.gameObject.activeSelf, 10), "ranker not shown");
			Assert.Equal(asked + 1, Game.server.HttpReceived("/api/RankingGet"));
			var ranker = (RankingListItemContext.DataPrototype)rankers[0];
			Assert.Equal("Ranker", ranker.name);
			Assert.True(ranker.isSelect);
			// a new player is not among the ranked rows: no rank of theirs
			Assert.Equal(string.Format(ST.Get("formatMyRanking"), "-"), Game.Field<Text>(panel, "_textMyRanking").text);

			panel.OnClickShowClothes();
			var clothes = Game.Field<ListItemSource>(Game.Appeared<CostumeViewDialog>(), "items");
			Assert.Equal(new[] { "w_hr_01", "w_ft_01" }, Enumerable.Range(0, clothes.Count).Select(i => ((ShopListItemContext.DataPrototype)clothes[i]).stockId));
		}

		// J39: the event list shows the running attendance event; its board receives today's slot once (EventRewardGet),
		// the reward applied and the board closed for the day
		[Fact]
		public void AttendanceEventFromTheEventListGivesTodaysRewardOnce()
		{
			Game.Enter();
			UI.Appear<EventListDialog>();
			var events = Game.Field<ListItemSource>(Game.Appeared<EventListDialog>(), "_items");
			var row = Enumerable.Range(0, events.Count).Select(i => (EventListItemContext.DataPrototype)events[i]).Single(e => e.eventId == "attend_01");
			EventListItemContext.OpenEventPage(Def.eventDefinition.events[row.eventId], row.eventId, null);
			AttendEventDialog board = Game.Appeared<AttendEventDialog>();
			Assert.Equal(7, Game.Field<ListItemSource>(board, "_items").Count);
			Assert.True(board._receiveBtn.interactable);
			int money = GameData.Account.money;
			int sent = Game.server.HttpReceived("/api/EventRewardGet");

			board.OnClickReceive();
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(Game.RunUntil(() => GameData.Account.money == money + 100, 10), "reward not applied");
			Assert.Equal(1, GameData.EventInfo.GetCurrentEventAttendInfo().cnt);
			Assert.False(GameData.EventInfo.IsAttendEventReceivable());
			Assert.False(board._receiveBtn.interactable);
			board.OnClickReceive();
			Game.RunUntil(() => false, 0.3f);
			Assert.Equal(sent + 1, Game.server.HttpReceived("/api/EventRewardGet"));
		}
}
}
