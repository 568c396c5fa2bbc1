using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using SdkStandIn = Seltaria.Internal.SeltariaSDKNativeLibraryStandIn;

namespace Seltaria.Tests
{
	// lucky box, special box, the in-app store, monthly VIP, level-up package, hot deal, VIP rewards,
	// each through its panel's own handlers. Real-money purchases stay unpaid unless a test sets the SDK stand-in to pay.
	public class OfferTests
	{
		// taps the reward panel's close area once the panel lets it be tapped (the reward animations lock it)
		static void CloseReward()
		{
			// The panel is locked while its animations run. Tapping it earlier would not close it.
			SimpleRewardGetPanel panel = Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(Game.RunUntil(() => Game.Field<GameObject>(panel, "_clickAreaClose").activeSelf, 10), "reward panel stays locked");
			panel.OnClickBack();
		}

		static void Confirm()
		{
			// Button 0 is the message box's confirm button.
			Game.Appeared<MessageBoxPanel>().OnClickButton0();
		}

		static int Sent(string packet)
		{
			// This counts the HTTP requests the test server has got on this path since it started.
			return Game.server.HttpReceived("/api/" + packet);
		}

		// the row the list's grid spawned for index, bound by the list's binder
		internal static T Row<T>(ListItemSource list, int index) where T : ListItemContext
		{
			// The index matches only while every row is active and the children keep the list's
			// order. GetComponentsInChildren skips inactive objects by default.
			return list.GetComponentsInChildren<T>()[index];
		}

		// a purchase with real money: refused by the billing SDK (nothing sent to the game server, nothing gained),
		// then paid once the stand-in pays, and the game server told
		static void PayFailsThenSucceeds(Action buy, string packet, Func<bool> gained)
		{
			// Billing must be set up before a purchase, or the purchase never reaches the billing
			// SDK.
			PhoneInterface.billingProvider.InitBilling();	// as LoginPanel.OnReceiveLogin does
			int before = Sent(packet);
			buy();
			Assert.True(Game.RunUntil(() => Game.Top<MessageBoxPanel>() != null, 10), "unpaid purchase not reported");
			// More than one message box can appear for one refused payment. Each is dismissed, and
			// the game runs half a second so the next one can appear.
			while (Game.Top<MessageBoxPanel>() != null)
			{
				Game.Top<MessageBoxPanel>().OnClickButton0();
				Game.RunUntil(() => false, 0.5f);
			}
			// An unpaid purchase must send nothing to the game server.
			Assert.Equal(before, Sent(packet));
			Assert.False(gained());

			// payPurchases is static, so it is reset in finally. Later tests then stay unpaid even
			// when this part fails.
			SdkStandIn.payPurchases = true;
			try
			{
				buy();
				Assert.True(Game.RunUntil(() => Sent(packet) > before && gained(), 10), packet + " not applied");
			}
			finally
			{
				SdkStandIn.payPurchases = false;
			}
		}

		// the slots come on opening, a costume of each gacha bundle; a ticket draws one slot into the bag; the box is kept
		// for the next start, its slot drawn marked; a free refresh renews the slots; without a ticket the box's gem price is
		// taken, and a refresh past the free ones its gems
		[Fact]
		public void LuckyBoxDrawsASlotWithATicketAndRefreshes()
		{
			Game.Enter();
			UI.Appear<LuckyBoxShopPanel>(null, null, null, true);
			LuckyBoxShopPanel panel = Game.Appeared<LuckyBoxShopPanel>();
			Assert.True(Game.RunUntil(() => GameData.Character.luckyBoxSlots.HasValue, 10), "slots not got");
			List<string> bundles = Def.stockDefinition.gachaSlots[0];
			Assert.Equal(bundles.Count, Game.Field<ListItemSource>(panel, "_items").Count);
			// Slot i must hold a costume from bundle i of the first slot set.
			Assert.All(bundles, (bundle, i) => Assert.Contains(Def.stockDefinition.gachaBundles[bundle], b => b.costumeId == GameData.Character.luckyBoxSlots.Value.slots[i].GetCostumeId()));

			panel.OnClickGachaPurchase();
			Game.Appeared<SimpleRewardGetPanel>();
			// After one draw, 2 tickets are left.
			Assert.Equal(2, GameData.Account.gachaTicket);
			// the slot drawn is got, and what it holds is given
			int drawn = GameData.Character.luckyBoxSlots.Value.getIdxs[0];
			CReward slot = GameData.Character.luckyBoxSlots.Value.slots[drawn];
			// Only a costume is checked in the bag. Other reward types are not checked here.
			Assert.True(slot.type != RewardType.costume || GameData.Items.HaveItemByItemId((string)slot.param[0]));

			CloseReward();
			// The slot contents are recorded before logging in again, so they can be compared with
			// what the server kept.
			List<object> slots = GameData.Character.luckyBoxSlots.Value.slots.Select(r => r.param[0]).ToList();
			UI.Disappear(Game.Appeared<LuckyBoxShopPanel>());
			Game.LogInAgain();
			bool selected = false;
			// The slots belong to the selected character, so a character is selected before the
			// box is opened again.
			new Packet.CharacterSelect(GameData.MyCharacters[0]).Send(r => selected = true);
			Assert.True(Game.RunUntil(() => selected, 10), "not selected");
			int updates = Sent("LuckyBoxSlotUpdate");
			UI.Appear<LuckyBoxShopPanel>(null, null, null, true);
			panel = Game.Appeared<LuckyBoxShopPanel>();
			Assert.True(Game.RunUntil(() => Sent("LuckyBoxSlotUpdate") > updates && GameData.Character.luckyBoxSlots.HasValue, 10), "slots not got");
			Assert.Equal(slots, GameData.Character.luckyBoxSlots.Value.slots.Select(r => r.param[0]));
			Assert.True(GameData.Character.luckyBoxSlots.Value.AlreadyGet(drawn));

			updates = Sent("LuckyBoxSlotUpdate");
			panel.OnClickRefresh();
			Confirm();
			Assert.True(Game.RunUntil(() => Sent("LuckyBoxSlotUpdate") > updates && !GameData.Character.luckyBoxSlots.Value.AlreadyGet(drawn), 10), "not refreshed");
			// No free refresh is left after this one, which the last refresh below relies on.
			Assert.Equal(0, GameData.Account.GetLuckyBoxFreeRefreshCnt());
			// the tickets left drawn, then one draw for the box's gems
			int gem = GameData.Account.gem;
			// The loop runs one more time than there are tickets. For example, with 2 tickets it
			// makes 3 draws, and only the last one costs gems.
			for (int ticket = GameData.Account.gachaTicket; ticket >= 0; ticket--)
			{
				panel.OnClickGachaPurchase();
				CloseReward();
				Game.Appeared<LuckyBoxShopPanel>();
			}
			Assert.Equal(gem - Def.stockDefinition_c.shopItems["luckyBox"].price.actual, GameData.Account.gem);
			// with no free refresh left, a refresh takes the day's refresh cost in gems
			gem = GameData.Account.gem;
			panel.OnClickRefresh();
			Confirm();
			Assert.True(Game.RunUntil(() => GameData.Account.gem == gem - Def.stockDefinition_c.GetGachaRefreshCost(0), 10), "refresh not paid");
		}

		// the special box lists the new sets; a voucher buys the set shown for the gender chosen
		[Fact]
		public void SpecialBoxBuysTheSetShownWithAVoucher()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			UI.Appear<SpecialBoxPanel>();
			// A longer wait is allowed because the box loads its assets before it appears.
			SpecialBoxPanel box = Game.Appeared<SpecialBoxPanel>(20f);
			Assert.NotEmpty(box.GetComponentsInChildren<NewBrandListItemContext>());
			int vouchers = GameData.Account.sBoxVoucher;
			// "w" is the gender chosen. The set bought must hold w_lbub_02.
			box.OnClickPurchase("w");
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.Equal(vouchers - 1, GameData.Account.sBoxVoucher);
			Assert.True(GameData.Items.HaveItemByItemId("w_lbub_02"));
		}

		// gems are bought through billing (unpaid: nothing; paid: ShopItemPurchase adds them);
		// money and energy are bought with gems through ShopItemPurchase
		[Fact]
		public void StoreSellsGemsForCashAndMoneyAndEnergyForGems()
		{
			Game.Enter();
			UI.Appear<AssetPurchaseDialog>(p => p.Init(type: RewardType.gem));
			AssetPurchaseDialog dialog = Game.Appeared<AssetPurchaseDialog>();
			var items = Game.Field<ListItemSource>(dialog, "_items");
			Assert.Equal(3, items.Count);
			// The first row's gems bring the account to 1060 gems once paid.
			PayFailsThenSucceeds(() => Row<AssetPurchaseBtnListItemContext>(items, 0).OnClickBtn(), "ShopItemPurchase", () => GameData.Account.gem == 1060);
			Assert.Equal(11, GameData.Account.vipExp);
			CloseReward();

			dialog = Game.Appeared<AssetPurchaseDialog>();
			dialog.OnClickMoneyTab();
			// The same list is refilled for the money tab, so items now holds the money rows.
			Assert.Equal(1, items.Count);
			Row<AssetPurchaseBtnListItemContext>(items, 0).OnClickBtn();
			Assert.True(Game.RunUntil(() => GameData.Account.money == 11000, 10), "money not bought");
			// Buying the money took 10 gems: 1060 - 10 = 1050.
			Assert.Equal(1050, GameData.Account.gem);

			dialog.OnClickEnergyTab();
			var energy = Game.Field<ListItemSource>(Game.Field<EnergyPurchaseContext>(dialog, "_energyPurchaseContext"), "_items");
			Assert.Equal(1, energy.Count);
			int before = GameData.Account.energy.value;
			Row<AssetPurchaseBtnListItemContext>(energy, 0).OnClickBtn();
			Assert.True(Game.RunUntil(() => GameData.Account.gem == 1040, 10), "energy not bought");
			Assert.True(GameData.Account.energy.value > before);
			// the status bar is under the dialog: the bought energy rolls up on the effect canvas's copy of it
			UnityEngine.UI.Text shown = Game.Field<UnityEngine.UI.Text>(UI.instance.effectCanvas, "_labelEnergy");
			// The label reads "value / max", so only the start is compared.
			Assert.True(Game.RunUntil(() => shown.text.StartsWith(GameData.Account.energy.value + " /"), 10), shown.text);
		}

		// the server sells money for gems while the gems cover the price, then refuses, and nothing moves
		[Fact]
		public void MoneyForGemsIsRefusedWhenTheGemsAreShort()
		{
			Game.Enter();
			// The price is cast to int so the division and remainder below are whole numbers.
			int price = (int)Def.stockDefinition_c.shopItems["money1"].price.actual;
			int gem = GameData.Account.gem;
			int bought = 0;
			ErrorCode refused = ErrorCode.None;
			while (refused == ErrorCode.None)
			{
				// The count of answers is taken before each request, so the wait ends on this
				// request's answer or refusal.
				int answers = bought;
				new Packet.ShopItemPurchase("shopItems", "money1").Send(r => bought++, (ec, em) => { refused = ec; return true; });
				Assert.True(Game.RunUntil(() => bought > answers || refused != ErrorCode.None, 10), "no answer");
			}
			// For example, 25 gems at a price of 10 buy two, leave 5, and the third purchase is
			// refused.
			Assert.Equal(gem / price, bought);
			Assert.Equal(gem % price, GameData.Account.gem);
		}

		// the monthly membership starts only after a paid purchase; its daily gems are then received once
		[Fact]
		public void MonthlyMembershipStartsWhenPaidAndGivesTheDailyGems()
		{
			Game.Enter();
			UI.Appear<AssetPurchaseDialog>(p => p.Init(type: RewardType.gem));
			var membership = Game.Field<MonthlyMembershipContext>(Game.Appeared<AssetPurchaseDialog>(), "_monthlyMembership");
			PayFailsThenSucceeds(() => { membership.OnClickStartMonthlyMembership(); Confirm(); }, "MembershipMonthlyStart", () => GameData.Account.IsMonthlyVipJoined());
			Game.Appeared<SimpleRewardGetPanel>();
			// The paid start gives 100 gems, and each day's receipt gives 10, making 1110 below.
			Assert.Equal(1100, GameData.Account.gem);
			CloseReward();

			Game.Appeared<AssetPurchaseDialog>();
			Assert.True(GameData.Account.IsMonthlyVipReceivable());
			membership.OnClickReceiveMonthlyMembershipReward();
			Assert.True(Game.RunUntil(() => !GameData.Account.IsMonthlyVipReceivable(), 10), "daily gems not received");
			Assert.Equal(1110, GameData.Account.gem);
			// kept: the next log-in finds the membership running, the day's gems taken and the month's costume in the bag
			Game.LogInAgain();
			Assert.True(GameData.Account.IsMonthlyVipJoined() && !GameData.Account.IsMonthlyVipReceivable());
			Assert.Equal(1110, GameData.Account.gem);
			// The day's gems were already taken, so asking for them again after logging in is
			// refused.
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.MembershipRewardGet()));
		}

		// the level-up package is joined only after a paid purchase; then a reached level's reward is received
		[Fact]
		public void LevelupPackageJoinsWhenPaidAndGivesTheLevelReward()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			UI.Appear<LevelupPkgPanel>();
			LevelupPkgPanel panel = Game.Appeared<LevelupPkgPanel>();
			PayFailsThenSucceeds(() => { panel.OnClickStartLevelupPkg(); Confirm(); }, "LevelupPkgStart", () => GameData.Account.IsLevelupPkgJoined());
			Assert.True(GameData.Account.IsLevelupPkgReceivable(0));

			var rewards = Game.Field<ListItemSource>(panel, "items_reward");
			Row<LevelupPkgRewardListItemContext>(rewards, 0).OnClickGet();
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(GameData.Account.IsLevelupPkgRewardAlreadyGet(0));
			// The level-0 reward adds 50 gems: 1000 + 50 = 1050.
			Assert.Equal(1050, GameData.Account.gem);
		}

		// the hot deal of the running event is bought only when paid, and once: its rewards and the purchase are kept for
		// the next log-in, where it is refused again
		[Fact]
		public void HotDealIsBoughtWhenPaidAndOnlyOnce()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			string eventId = Def.eventDefinition.GetAppliedQuizEventId(QuizEventType.hotdeal);
			UI.Appear(Def.eventDefinition.events[eventId].scene);
			HotDealEventDialog dialog = Game.Appeared<HotDealEventDialog>();
			// the preview shows one decoration for each costume of the deal
			dialog.OnClickPreview();
			Transform decos = Game.Field<Transform>(Game.Appeared<CostumePreviewPanel>(), "_decoGrid");
			// Only active decorations are counted, so the grid's unused ones are ignored.
			Assert.Equal(Game.Field<List<CReward>>(dialog, "costumeRewards").Count, decos.Cast<Transform>().Count(deco => deco.gameObject.activeSelf));
			UI.Disappear(Game.Top<CostumePreviewPanel>());
			// The dialog is looked up again once the preview is gone.
			dialog = Game.Appeared<HotDealEventDialog>();
			PayFailsThenSucceeds(() => { dialog.OnClickPurchase(); Confirm(); }, "HotDealPurchase", () => GameData.Account.IsAlreadyPurchasedHotdeal(eventId));
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(GameData.Items.HaveItemByItemId("w_ft_02"));
			CloseReward();

			Game.LogInAgain();
			Assert.True(GameData.Account.IsAlreadyPurchasedHotdeal(eventId));
			Assert.Equal(1100, GameData.Account.gem);
			// Asking the server directly is refused even though the client still offers the
			// button.
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.HotDealPurchase(Def.eventDefinition.hotdeal[eventId].seltariaPid)));
			Game.Appeared<HotDealEventDialog>().OnClickPurchase();
			// A second purchase from the dialog is stopped with a message whose title holds the
			// error's name.
			Assert.Contains("AlreadyPurchasedHotdeal", Game.Appeared<MessageBoxPanel>().Title);
		}

		// the VIP level's achievement gift and today's daily gift are received once each
		[Fact]
		public void VipGiftsAreReceivedOnceEach()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			UI.Appear<VipInfoDialog>(p => { p.Init(); });
			VipInfoDialog dialog = Game.Appeared<VipInfoDialog>();
			// the level's gift (gems, no costume) previewed: the preview's avatar still loads
			dialog.OnClickAchieveGiftPreview();
			CostumePreviewPanel preview = Game.Appeared<CostumePreviewPanel>(20f);
			Assert.True(Game.RunUntil(() => Game.Field<SingleAvatarContext>(preview, "_singleAvatarContext").GetAvatar() != null, 10f), "no avatar");
			UI.Disappear(preview);
			dialog = Game.Appeared<VipInfoDialog>();

			dialog.OnClickAchieveGiftRecv();
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.True(GameData.Account.IsVipAchieveRewardAlreadyGet(1));
			CloseReward();
			Game.Appeared<VipInfoDialog>().OnClickDailyGiftRecv();
			Game.Appeared<SimpleRewardGetPanel>();
			Assert.False(GameData.Account.IsVipDailyRewardGettable());
			// The level gift plus the daily gift bring the account to 1011 gems.
			Assert.Equal(1011, GameData.Account.gem);
			CloseReward();

			int achieves = Sent("VipAchieveRewardGet");
			int dailies = Sent("VipDailyRewardGet");
			Game.Appeared<VipInfoDialog>().OnClickAchieveGiftRecv();
			dialog.OnClickDailyGiftRecv();
			// Half a second lets any request sent reach the server before the counts are compared.
			// Both counts must stay the same, because the client stops claims already taken.
			Game.RunUntil(() => false, 0.5f);
			Assert.Equal(achieves, Sent("VipAchieveRewardGet"));
			Assert.Equal(dailies, Sent("VipDailyRewardGet"));
		}

		// the VIP claims are kept: at the next log-in the level's gift and the day's gift are taken, and asked again (or for
		// a level not reached) they are refused
		[Fact]
		public void VipClaimsAreKeptAndRefusedAgain()
		{
			Game.Enter();
			bool achieved = false, daily = false;
			new Packet.VipAchieveRewardGet(1).Send(r => achieved = true);
			new Packet.VipDailyRewardGet().Send(r => daily = true);
			Assert.True(Game.RunUntil(() => achieved && daily, 10), "not claimed");

			Game.LogInAgain();
			Assert.Equal(1011, GameData.Account.gem);
			Assert.True(GameData.Account.IsVipAchieveRewardAlreadyGet(1));
			Assert.False(GameData.Account.IsVipDailyRewardGettable());
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.VipAchieveRewardGet(1)));
			// Level 2 has not been reached, so its gift is refused like a claim already taken.
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.VipAchieveRewardGet(2)));
			Assert.Equal(ErrorCode.RewardNotExist, Game.Refused(new Packet.VipDailyRewardGet()));
		}
	}
}
