using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Seltaria.Tests
{
	// world tour stages, auto-clear and clear-count reset, audition and contest, played through their panels
	public class PlayTests
	{
		// the map opens stage 1-1, its story plays to the end, its start dresses for the show; the show's result
		// handler clears the stage: the character's clear state follows the server and the next stage opens
		[Fact]
		public void WorldTourStageStoryDressAndClearOpenTheNextStage()
		{
			// the character picked (its avatar the main one) and the game avatar made, as the main menu leaves them; then
			// MainMenuPanel.OnClickFashionShow's call (the main menu itself does not open yet with blank prefabs)
			Game.Enter();
			Game.LoadAssetBundles();
			UI.Appear<CharacterSelectPanel>();
			Game.Appeared<CharacterSelectPanel>(20f);
			AsyncRequest<bool> made = MonoSingleton<AvatarManager>.instance.MakeGameAvatar();
			Assert.True(Game.RunUntil(() => made.isDone, 10f), "no game avatar");
			UI.Appear<SingleModePanel>();
			SingleModePanel map = Game.Appeared<SingleModePanel>(20f);
			Assert.False(GameData.Character.IsSingleModeStageEnterable(1, 1, 2));
			// stage 1-1 entered from the map and its story read to its end: its dress-up
			FashionShowMyBagPanel EnterStage(SingleModePanel map)
			{
				map.OnClickStage(0);
				Game.Appeared<SingleModeStageEnterDialog>(20f).OnClickEnter();
				SingleModeStagePanel stage = Game.Appeared<SingleModeStagePanel>(20f);
				Assert.True(Game.RunUntil(() => { stage.OnClickNext(); return !stage._btnNext.gameObject.activeSelf; }, 20f), "story not over");
				stage.OnClickStart();
				Assert.True(Game.RunUntil(() => Game.Top<FashionShowMyBagPanel>() != null, 10f), "no dress-up for the stage");
				return Game.Top<FashionShowMyBagPanel>();
			}
			FashionShowMyBagPanel bag = EnterStage(map);
			Assert.Equal(1, bag.stageNum);
			// the stage's wished and recommended items come first (a tap on one not had offers where to get it): the bag's own costumes,
			// a costume of each part worn from the bag's rows dresses the stage's avatar
			void Dress(FashionShowMyBagPanel bag)
			{
				var categories = Game.Field<ListItemSource>(bag, "items_category");
				foreach (int category in Enumerable.Range(0, categories.Count).Where(i => !new[] { "hope", "recommend", "prev" }.Contains(((CategoryListItemContext.DataPrototype)categories[i]).category)))
				{
					bag.OnClickCategory(category);
					DressRoomStockListItemContext row = bag.items.GetComponentsInChildren<DressRoomStockListItemContext>().First();
					row.OnClick();
					Assert.True(Game.RunUntil(() => bag._singleAvatarContext.GetAvatar().GetCostumeList().Exists(c => c.di == row.data.GetStockId()), 10f), "not dressed");
				}
			}
			Dress(bag);

			// the stage's fashion battle takes the stage's energy, plays (the photo time's notes missed) and offers its result
			int energy = GameData.Account.energy.UpdateValueLastUpdateTime().value;
			bag.OnClickOK();
			SingleFashionBattlePanel show = Game.Appeared<SingleFashionBattlePanel>(20f);
			Assert.Equal(energy - Def.generalDefinition.energy.energyCostSingleMode, GameData.Account.energy.value);
			// a photo time note tapped twice counts once
			PhotoTimeController ctr = Game.Field<PhotoTimeController>(show, "photoTimeCtr");
			PhotoTimeNote note = null;
			Assert.True(Game.RunUntil(() => (note = ctr.GetComponentsInChildren<PhotoTimeNote>().FirstOrDefault()) != null, 60f), "no note");
			note.OnPointerDown();
			int pt = ctr.totalScorePt;
			note.OnPointerDown();
			Assert.Equal(pt, ctr.totalScorePt);
			Assert.True(Game.RunUntil(() => Game.Field<Button>(Game.Field<FashionBattleScoreContext>(show, "scoreContext"), "_btnShowResult").gameObject.activeSelf, 60f), "show not over");
			// its notes went back to the pool (one left would wake at the next show with this show's avatar gone)
			Assert.Empty(show.GetComponentsInChildren<PhotoTimeNote>(true));
			show.OnClickShowResult();
			Assert.True(Game.RunUntil(() => Game.Top<SingleModeStageResultPanel>() != null, 10f), "no result");
			Assert.Equal(3, GameData.Character.GetSingleModeGetScore(1, 1, 1));
			// the result shows the three stars one after another
			Transform stars = Game.Field<UIStageStars>(Game.Top<SingleModeStageResultPanel>(), "_scoreStars").transform;
			Assert.True(Game.RunUntil(() => stars.Cast<Transform>().Count(star => star.gameObject.activeSelf) == 3, 10f), "stars not shown");
			Assert.True(GameData.Character.IsSingleModeStageEnterable(1, 1, 2));
			// the three-star clear's outfit is the stage's best dresser (the reward closed, the result's buttons shown)
			Game.Appeared<SimpleRewardGetPanel>().OnClickBack();
			Game.Appeared<SingleModeStageResultPanel>().OnClickBestDresserBtn();
			BestDresserDialog best = Game.Appeared<BestDresserDialog>(20f);
			Assert.True(Game.RunUntil(() => best.GetComponentsInChildren<BestDresserListItemContext>().Length == 1, 10f), "no best dresser");
			Assert.Equal(best.GetComponentInChildren<BestDresserListItemContext>().data.bestDresserInfo.costumes.Count, best.GetComponentsInChildren<DressRoomStockListItemContext>().Length);

			// the second slot makes a male character once chapter 1's outro (maleAvailableStageNum, stage 1-5) is cleared,
			// not before
			UI.Appear<CharacterSelectPanel>();
			CharacterSelectPanel select = Game.Appeared<CharacterSelectPanel>(20f);
			select.OnClickCharacterCreate(1);
			Game.RunUntil(() => false, 1f);
			Assert.Same(select, Game.Top<CharacterSelectPanel>());
			for (int i = 2; i <= 4; i++)
				new Packet.SingleModeStageClear(1, 1, i, 3, null).Send();
			new Packet.SingleModeStageOutroRewardGet(1, 1, 5).Send();
			Assert.True(Game.RunUntil(() => GameData.Character.IsClearSingleModeStage(1, 1, 5), 10f), "stages not cleared");
			select.OnClickCharacterCreate(1);
			CharacterCreatePanel create = Game.Appeared<CharacterCreatePanel>(20f);
			Assert.True(Game.RunUntil(() => Game.Field<ListItemSource>(create, "items_category").Count > 0, 20f), "no male avatar");
			// his default look wears the male face, though the list's first face is the female one
			Assert.Contains(Game.Field<AvatarContext>(create, "_avatarContext").GetAvatar(0).GetCostumeList(), c => c.di == "m_face_01");
			create.OnClickSelectFace();
			create.OnClickSelectDress();
			Game.Field<InputField>(create, "_inputCharacterName").text = "Bob";
			create.OnClickCreateCharacter();
			Assert.True(Game.RunUntil(() => GameData.MyCharacters.Count == 2, 20f), "no male created");
			Assert.Equal(Gender.m, GameData.MyCharacters[1].gender);

			// his world tour is the male definition's: his stage 1-1, dressed from his bag, clears with the stars and money it earns
			Game.Appeared<MainMenuPanel>(20f).OnClickFashionShow();
			Assert.Equal("Bob", GameData.Character.name);
			bag = EnterStage(Game.Appeared<SingleModePanel>(20f));
			Dress(bag);
			int money = GameData.Account.money;
			bag.OnClickOK();
			show = Game.Appeared<SingleFashionBattlePanel>(20f);
			Assert.True(Game.RunUntil(() => Game.Field<Button>(Game.Field<FashionBattleScoreContext>(show, "scoreContext"), "_btnShowResult").gameObject.activeSelf, 60f), "his show not over");
			show.OnClickShowResult();
			Assert.True(Game.RunUntil(() => Game.Top<SingleModeStageResultPanel>() != null, 10f), "no result for him");
			Assert.Equal(3, GameData.Character.GetSingleModeGetScore(1, 1, 1));
			Assert.True(Game.RunUntil(() => GameData.Account.money == money + 100, 10f), "his stage's money not given");
		}

		// a stage played out (five plays) asks for a count reset, the reset dialog charges it back to zero; an
		// auto-clear of one counts a clear, one of five needs the VIP level that allows it and sends nothing; at that level
		// the plays left are played at once, their dialog lists each play's rewards and closes
		[Fact]
		public void ClearCountResetAndAutoClearFollowTheStageCountsAndTheVipRule()
		{
			Game.Enter();
			// the stage cleared, then played five times (FashionShowMyBagPanel.OnClickOK's packet)
			new Packet.SingleModeStageClear(1, 1, 1, 3, null).Send();
			int energy = GameData.Account.energy.UpdateValueLastUpdateTime().value;
			for (int i = 1; i <= 5; i++)
			{
				new Packet.SingleModeStageEnter(1, 1, 1, new List<string>()).Send();
				int plays = i;
				Assert.True(Game.RunUntil(() => GameData.GetSingleModeStageClearCount(1, 1, 1) == plays, 10f), "stage not played out");
			}
			// each play took the stage's energy cost
			Assert.Equal(energy - 5 * Def.generalDefinition.energy.energyCostSingleMode, GameData.Account.energy.value);
			UI.Appear<SingleModeStageEnterDialog>(p => p.Init(1, 1, 1, false));
			SingleModeStageEnterDialog enter = Game.Appeared<SingleModeStageEnterDialog>(20f);

			enter.OnClickEnter();
			Game.Appeared<MessageBoxPanel>(20f).OnClickButton0();
			Game.Appeared<SingleModeClearCountResetDialog>(20f).OnClickReset();
			Assert.True(Game.RunUntil(() => GameData.GetSingleModeStageClearCount(1, 1, 1) == 0, 10f), "count not reset");
			Assert.Equal(1, GameData.GetSingleModeStageClearCountResetCount(1, 1, 1));

			Game.Appeared<SingleModeStageEnterDialog>(20f).OnClickAutoClear(1);
			Game.Appeared<SimpleRewardGetPanel>(20f);
			Assert.Equal(1, GameData.GetSingleModeStageClearCount(1, 1, 1));

			int sent = Game.server.HttpReceived("/api/SingleModeStageAutoClear");
			enter.OnClickAutoClear(5);
			Assert.Equal(ST.Get("titleAutoClearNotAvailable"), Game.Appeared<MessageBoxPanel>(20f).Title);
			Assert.Equal(sent, Game.server.HttpReceived("/api/SingleModeStageAutoClear"));
			Game.Top<MessageBoxPanel>().OnClickButton0();

			// VIP level 2 (the gems' purchase paid): four plays left, the notice's OK plays them
			new Packet.ShopItemPurchase("iapProducts", "3").Send();
			Assert.True(Game.RunUntil(() => GameData.CanAutoPlay, 10f), "no VIP level 2");
			enter.OnClickAutoClear(5);
			Game.Appeared<MessageBoxPanel>(20f).OnClickButton0();
			AutoClearRewardDialog rewards = Game.Appeared<AutoClearRewardDialog>(20f);
			Assert.True(Game.RunUntil(() => Game.Field<GameObject>(rewards, "_closeBtnObj").activeSelf, 10f), "plays not all listed");
			AutoClearRewardsListItemContext[] played = rewards.GetComponentsInChildren<AutoClearRewardsListItemContext>();
			Assert.Equal(4, played.Length);
			Assert.All(played, play => Assert.NotEmpty(play.GetComponentsInChildren<RewardListItemContext>()));
			rewards.OnClickBack();
			Assert.True(Game.RunUntil(() => Game.Top<AutoClearRewardDialog>() == null, 10f), "plays' dialog not closed");
			Assert.Equal(5, GameData.GetSingleModeStageClearCount(1, 1, 1));

			// a play's exp that levels the player up opens the level-up dialog once, after its effect
			int exp = Def.expDefinition.GetMaxExpByLev(GameData.Account.GetLev()) - GameData.Account.exp + 1;
			UI.Appear<AutoClearRewardDialog>(p => p.Init("", new List<List<CReward>> { new List<CReward> { new CReward(RewardType.exp, exp) } }));
			Game.Appeared<LevelupDialog>(20f).OnClickBack();
			Game.RunUntil(() => false, 3f);
			Assert.Empty(UI.GetAllPanelContextsInStack().OfType<LevelupDialog>());
		}

		// a clear gives the stage's rewards of its stars and drops the drop event's token; an auto-clear takes the
		// energy and gives the rewards again; the chapter's stars reach its star reward, and the outro gives its own; all are kept
		// for the next log-in; a clear with too few fans, an auto-clear of five below the VIP level and a second star or outro
		// reward are refused
		[Fact]
		public void StageClearAndAutoClearRewardsAreKept()
		{
			Game.Enter();
			int money = GameData.Account.money;
			int energy = GameData.Account.energy.UpdateValueLastUpdateTime().value;
			Packet.SingleModeStageClear.ReceiveData cleared = null;
			new Packet.SingleModeStageClear(1, 1, 1, 3, null).Send(r => cleared = r);
			Assert.True(Game.RunUntil(() => cleared != null, 10f), "not cleared");
			Assert.Equal(new[] { RewardType.money, RewardType.eventToken }, cleared.rewards.Select(r => r.type));
			Assert.Equal(1, GameData.EventInfo.GetCurrentDropEventInfo("drop_01").GetTokenCnt("dropToken"));
			Packet.SingleModeStageAutoClear.ReceiveData auto = null;
			new Packet.SingleModeStageAutoClear(1, 1, 1, 1).Send(r => auto = r);
			Assert.True(Game.RunUntil(() => auto != null, 10f), "not auto-cleared");
			Assert.Equal(energy - Def.generalDefinition.energy.energyCostSingleMode, GameData.Account.energy.value);
			Assert.Equal(2, GameData.EventInfo.GetCurrentDropEventInfo("drop_01").GetTokenCnt("dropToken"));
			Packet.SingleStarRewardGet.ReceiveData star = null;
			new Packet.SingleStarRewardGet(1, 0).Send(r => star = r);
			Packet.SingleModeStageOutroRewardGet.ReceiveData outro = null;
			new Packet.SingleModeStageOutroRewardGet(1, 1, 5).Send(r => outro = r);
			Assert.True(Game.RunUntil(() => star != null && outro != null, 10f), "no star or outro reward");
			Assert.Equal(Def.singleModeDefinition.starRewards[1].rewards[0].GetPureAmount(), star.rewards[0].GetPureAmount());
			Assert.True(GameData.Character.IsClearSingleModeStage(1, 1, 5));

			Game.LogInAgain();
			Assert.Equal(money + 300, GameData.Account.money);
			Assert.Equal(energy - Def.generalDefinition.energy.energyCostSingleMode, GameData.Account.energy.UpdateValueLastUpdateTime().value);
			Assert.True(GameData.MyCharacters[0].AlreadyGetSingleStarReward(1, 0));
			Assert.NotEqual(ErrorCode.None, Game.Refused(new Packet.SingleModeStageClear(1, 1, 1, 0, null)));
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.SingleModeStageAutoClear(1, 1, 1, 5)));
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.SingleStarRewardGet(1, 0)));
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.SingleModeStageOutroRewardGet(1, 1, 5)));
		}

		// the contest main panel opens from the main menu and loads the contest in force, its taste-catch read before any
		// contest was loaded; dressed in the bag, the player joins, votes in each round and reaches the result: the entry's energy
		// taken, the rank's reward given, and the main panel shows the rank as the contest's best, whose boxes are opened once
		[Fact]
		public void AContestRunsFromItsMainPanelToItsResult()
		{
			MainMenuPanel menu = Game.MainMenu();
			ContestGameData.instance.Proto = null;	// as at a new start of the app
			menu.OnClickContest();
			ContestMainPanel main = Game.Appeared<ContestMainPanel>(20f);
			Assert.Same(Def.contestDefinition.GetCurrentAppliedContestInfo(GameData.Account.GetCurrentCotestInfo().appliedDtm), ContestGameData.instance.Proto);
			main.OnClickPrepareBtn();
			ContestMyBagPanel bag = Game.Appeared<ContestMyBagPanel>(20f);
			for (int i = 0; i < Game.Field<ListItemSource>(bag, "items_category").Count; i++)
			{
				bag.OnClickCategory(i);
				bag.OnClickStockItem(0);
			}
			int energy = GameData.Account.energy.UpdateValueLastUpdateTime().value;
			int money = GameData.Account.money;
			bag.OnClickContestParticipation();

			ContestFinalElectionPanel show = Game.Appeared<ContestFinalElectionPanel>(20f);
			// the waiting room counts the player out of the room's seats
			Assert.Equal("1/8", Game.Field<Text>(Game.Field<ContestStartWaitingContext>(show, "_areaStartWaitingRect"), "_userCntText").text);
			var choice = Game.Field<ContestTasteCatchChoiceAnswerObj>(show, "_choiceAnswerObj");
			Assert.True(Game.RunUntil(() =>
			{
				if (choice.isActiveAndEnabled)
				{
					choice.OnClickLeft();
				}
				return show._contestFinishBtn.gameObject.activeInHierarchy;
			}, 120f), "no result");
			Assert.Equal(energy - Def.generalDefinition.energy.energyCostContest, GameData.Account.energy.value);
			int rank = GameData.Account.contestInfo.maxRank;
			show.OnClickContestFinish();
			int reward = Def.contestDefinition.rewards[ContestGameData.instance.Proto.ingameRew][rank - 1][0].GetPureAmount();
			Assert.True(Game.RunUntil(() => GameData.Account.money == money + reward, 10f), "no reward");
			show.OnClickRewardPopupOk();
			Assert.True(Game.RunUntil(() => Game.Top<ContestMainPanel>() == main && main.state == PanelState.Top, 20f), "not back");
			Assert.Equal(string.Format(ST.Get("formatContestMyMaxRank"), rank), Game.Field<Text>(main, "_textMaxRank").text);

			// the rank boxes from the best rank down are opened once, one entry a box; the bonus box then offered takes its gems once
			main.OnClickBagReward();
			SimpleRewardGetPanel boxes = Game.Appeared<SimpleRewardGetPanel>();
			Assert.Equal(Enumerable.Range(1, 3).Select(r => r >= rank), GameData.Account.contestInfo.isReceived);
			int gem = GameData.Account.gem;
			boxes.OnClickBack();
			Assert.True(Game.RunUntil(() => Game.Top<ContestMainPanel>() == main, 10), "boxes not closed");
			main.OnClickBonusBagOpenConfirm();
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(GameData.Account.contestInfo.getBonusReward);
			Assert.Equal(gem - Def.contestDefinition.bonusBoxOpen, GameData.Account.gem);
			ErrorCode boxRefused = ErrorCode.None, bonusRefused = ErrorCode.None;
			new Packet.ContestMaxRankRewardGet().Send(r => { }, (ec, em) => { boxRefused = ec; return true; });
			new Packet.BonusBoxContestRewardGet().Send(r => { }, (ec, em) => { bonusRefused = ec; return true; });
			Assert.True(Game.RunUntil(() => boxRefused == ErrorCode.RewardNotExist && bonusRefused == ErrorCode.RewardNotExist, 10f), "a box opened twice");
		}

		// the audition's main panel, its bag dressed in each part and its show played to the photo time's end: the
		// result handler sends AuditionClear and shows the reward
		[Fact]
		public void AuditionPlaysToItsResult()
		{
			Game.MainMenu().OnClickAudition();
			Game.Appeared<AuditionMainPanel>(20f).OnClickStartAudition("w");
			AuditionMyBagPanel bag = Game.Appeared<AuditionMyBagPanel>(20f);
			var categories = Game.Field<ListItemSource>(bag, "items_category");
			foreach (int category in Enumerable.Range(0, categories.Count).Where(i => !new[] { "hope", "recommend", "prev" }.Contains(((CategoryListItemContext.DataPrototype)categories[i]).category)))
			{
				bag.OnClickCategory(category);
				bag.items.GetComponentsInChildren<DressRoomStockListItemContext>().First().OnClick();
			}
			int clears = Game.server.HttpReceived("/api/AuditionClear");
			bag.OnClickOK();
			Game.Appeared<AuditionPlayPanel>(20f);
			Assert.True(Game.RunUntil(() => Game.server.HttpReceived("/api/AuditionClear") == clears + 1 && Game.Top<SimpleRewardGetPanel>() != null, 90f), "no AuditionClear");
		}

		// each entry (AuditionMyBagPanel's packet) counts a play and faces five other entrants; a play's clear places the
		// character among them and gives the definition's reward for each grade its score reached; the score, the rank, the best
		// outfit and the outfits worn are kept for the next log-in; a clear with no play entered, and an entry past the
		// definition's plays, are refused
		[Fact]
		public void AuditionPlaysAreCountedAndRanked()
		{
			Game.Enter();
			string adId = Def.auditionDefinition.GetCurrentAuditionId(Gender.w);
			var ids = new List<string> { GameData.Character.id };
			List<string> outfit = GameData.Character.costumes.Select(c => c.di).ToList();
			Packet.AuditionClear.ReceiveData low = null, high = null;
			for (int i = 1; i <= Def.auditionDefinition.playCnt; i++)
			{
				Packet.AuditionEnter.ReceiveData entered = null;
				new Packet.AuditionEnter(adId, outfit, i == 1 ? outfit : new List<string>()).Send(r => entered = r);
				Assert.True(Game.RunUntil(() => entered != null, 10f), "not entered");
				Assert.Equal(5, entered.otherCostumesList.Count);
				int plays = i;
				new Packet.AuditionPlayCntGet(ids, adId, null).Send();
				Assert.True(Game.RunUntil(() => GameData.AuditionPlayCntMap != null && GameData.AuditionPlayCntMap.GetValueOrDefault(ids[0]) == plays, 10f), "plays not counted");
				if (i == 1)
				{
					new Packet.AuditionClear(adId, 0, new List<string>()).Send(r => low = r);
					Assert.True(Game.RunUntil(() => low != null, 10f), "no clear");
				}
			}
			Assert.Equal(6, low.totalCnt);
			new Packet.AuditionClear(adId, 1000000, outfit).Send(r => high = r);
			Assert.True(Game.RunUntil(() => high != null, 10f), "no clear");
			Assert.Equal(1, high.rank);
			Assert.True(low.rank > high.rank);
			Assert.Equal(10, low.rewards[0].GetPureAmount());
			Assert.Equal(10 * (Def.auditionDefinition.maxGrade + 1), high.rewards[0].GetPureAmount());

			Game.LogInAgain();
			Assert.Equal(1000000, GameData.Account.auditionInfo.GetMyAuditionScore(ids[0]));
			Assert.Equal(1, GameData.Account.auditionInfo.GetMyAuditionRank());
			Assert.Equal(outfit, GameData.Account.auditionInfo.GetMyAuditionBestCostumeList(ids[0]));
			Assert.Equal(outfit, GameData.Account.auditionInfo.GetMyAuditionAlreadyWearCostumeList(ids[0]));

			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.AuditionClear(adId, 1000000, new List<string>())));
			Assert.NotEqual(ErrorCode.None, Game.Refused(new Packet.AuditionEnter(adId, new List<string>(), new List<string>())));

			// the next day the day's entry is a record of the history, whose rank's reward is given once
			GameServer.Server.ahead = TimeSpan.FromDays(1);
			Def.UpdateDefinitionDataFromServer();
			Assert.True(Game.RunUntil(() => Def.AllDataReady() && !Def.isBusy(), 30f), "definitions not ready");
			Game.LogInAgain();
			Game.LoadAssetBundles();
			UI.Appear<AuditionMainPanel>();
			Game.Appeared<AuditionMainPanel>(20f).OnClickHistory();
			AuditionHistoryPanel history = Game.Appeared<AuditionHistoryPanel>();
			Func<AuditionHistorylListItemContext> row = () => history.GetComponentsInChildren<AuditionHistorylListItemContext>().FirstOrDefault(r => r.data != null);
			Assert.True(Game.RunUntil(() => row() != null, 10f), "no record");
			Assert.Equal(1, row().data.record.rank);
			int gem = GameData.Account.gem;
			row().OnClick();
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(Game.RunUntil(() => GameData.Account.gem == gem + 30, 10f), "record's reward not given");
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.AuditionRecordRewardGet(new List<string> { row().data.record.id })));
		}
	}
}
