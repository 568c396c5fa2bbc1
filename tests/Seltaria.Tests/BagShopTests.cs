using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Seltaria.Tests
{
	// my bag, material sale, acquisition guide, cart, item making, through their panels' own handlers
	public class BagShopTests
	{
		// row `index` of the panel's list holding TData, as its grid shows it: a blank row prefab bound by the panel's own Binder
		static T Row<T, TData>(PanelContext panel, int index) where T : ListItemContext
		{
			// Takes the first list whose item at index is TData, which picks among a panel's
			// several lists by data type. If no list matches, First throws.
			ListItemSource source = panel.GetComponentsInChildren<ListItemSource>(true).First(s => s.Count > index && s[index] is TData);
			T row = ObjectPool.Spawn("Prefab/UIListItem/" + typeof(T).Name).GetComponent<T>();
			source.FillContext(index, row);
			return row;
		}

		// the main menu's bag lists the categories and the held costumes as rows; wearing a costume from a row,
		// then one of another category, sends DressChange with each
		[Fact]
		public void MyBagListsRowsAndSendsDressChangeForEachCostumeWorn()
		{
			Game.MainMenu().OnClickMyBag();
			MyBagPanel bag = Game.Appeared<MyBagPanel>(20f);
			Assert.NotEmpty(bag.GetComponentsInChildren<CategoryListItemContext>());
			// Two categories, so the second costume worn is of another category than the first.
			foreach (int category in new[] { 0, 1 })
			{
				bag.OnClickCategory(category);
				DressRoomStockListItemContext row = bag.items.GetComponentsInChildren<DressRoomStockListItemContext>().First();
				// Counted right before the tap; exactly one more DressChange is expected for it.
				int sent = Game.server.HttpReceived("/api/DressChange");
				row.OnClick();
				Assert.True(Game.RunUntil(() => Game.server.HttpReceived("/api/DressChange") == sent + 1, 10f), "no DressChange");
				Assert.Contains(GameData.Character.costumes, c => c.di == row.data.GetStockId());
			}
		}

		[Fact]
		public void MaterialBagSellsAMaterialForMoney()
		{
			Game.Enter();
			UI.Appear<MaterialBagPanel>();
			MaterialBagPanel bag = Game.Appeared<MaterialBagPanel>(20f);
			int held = GameData.Materials.GetCnt("mat_01");
			long money = GameData.Account.money;
			// At least two are needed, since one plus tap sells two.
			Assert.True(held >= 2, "no material to sell");
			bag.GetComponentsInChildren<MaterialListItemContext>().First().OnClick();
			MaterialSellPanel sell = Game.Appeared<MaterialSellPanel>(20f);
			sell.OnClickPlus();
			sell.OnClickSell();
			Assert.True(Game.RunUntil(() => GameData.Materials.GetCnt("mat_01") == held - 2, 10f), "count not down");
			// Two sold at the definition's price. For example, with a sellPrice of 50, money rises
			// by 100.
			Assert.Equal(money + 2 * Def.costumeMaterialDefinition.materials["mat_01"].sellPrice, GameData.Account.money);
		}

		[Fact]
		public void AcquisitionGuideListsWhereACostumeDropsAndOpensTheStage()
		{
			Game.Enter();
			// MyBagPanel.OnClickStockItem on a hoped-for costume not held
			UI.Appear<ItemAcquisitionPathDialog>((p) => p.Init("w_hr_02", GA.PathIntoShop.WorldTour, 0));
			ItemAcquisitionPathDialog guide = Game.Appeared<ItemAcquisitionPathDialog>(20f);
			// Rows in the order the guide lists them: the stage drop first, then the normal shop.
			var stage = Row<ItemAcquisitionPathBtnListItemContext, ItemAcquisitionPathBtnListItemContext.DataPrototype>(guide, 0);
			var shop = Row<ItemAcquisitionPathBtnListItemContext, ItemAcquisitionPathBtnListItemContext.DataPrototype>(guide, 1);
			Assert.Equal(DropInfosDetailPrototype.DropType.costume, stage.data.dropInfo.dropType);
			Assert.Equal(DropInfosDetailPrototype.DropType.shop_normal, shop.data.dropInfo.dropType);
			stage.OnClickBtn();
			Game.Appeared<SingleModeStageEnterDialog>(20f);
		}

		// a stage's recommended costume opens the guide from its row; the guide lists the costume's routes as rows, and
		// the lucky box's route opens the lucky box
		[Fact]
		public void StageRecommendedCostumeGuideListsRoutesThatOpenTheirScreen()
		{
			Game.Enter();
			Game.LoadAssetBundles();
			UI.Appear<SingleModeStageEnterDialog>(p => p.Init(1, 1, 1, false));
			Game.Appeared<SingleModeStageEnterDialog>(20f).GetComponentInChildren<RecommendListItemContext>().OnClick();
			ItemAcquisitionPathDialog guide = Game.Appeared<ItemAcquisitionPathDialog>(20f);
			var routes = guide.GetComponentsInChildren<ItemAcquisitionPathBtnListItemContext>();
			Assert.Equal(new[] { DropInfosDetailPrototype.DropType.shop_make, DropInfosDetailPrototype.DropType.shop_luckybox }, routes.Select(r => r.data.dropInfo.dropType));
			// Index 1 is the lucky box route, per the order checked just above.
			routes[1].OnClickBtn();
			Game.Appeared<LuckyBoxShopPanel>(20f);
		}

		// the beauty shop lists its stock (bStockList) of the character's gender
		[Fact]
		public void BeautyShopListsItsStock()
		{
			Game.MainMenu().OnClickShoping();
			Game.Appeared<ShoppingPanel>(20f).OnClickBeautyShop();
			DesignShopPanel shop = Game.Appeared<DesignShopPanel>(20f);
			Assert.Contains(shop.GetComponentsInChildren<DressRoomStockListItemContext>(), row => row.data.GetStockId() == "w_hr_01");
		}

		[Fact]
		public void CostumeMakeTurnsADesignIntoTheCostume()
		{
			Game.Enter();
			// ItemAcquisitionPathDialog's shop_make path
			UI.Appear<CostumeMakePanel>((p) => p.Init("w_ub_02", GA.PathIntoShop.None));
			CostumeMakePanel make = Game.Appeared<CostumeMakePanel>(20f);
			Assert.NotEmpty(make.GetComponentsInChildren<DressRoomStockListItemContext>());
			// The design needs one design source and one material.
			Assert.Equal(1, Game.Field<ListItemSource>(make, "_designsourceItems").Count);
			Assert.Equal(1, Game.Field<ListItemSource>(make, "_materialItems").Count);
			Assert.False(GameData.Items.HaveItemByItemId("w_ub_02"));
			long money = GameData.Account.money;
			int held = GameData.Materials.GetCnt("mat_01");
			make.OnClickMake();
			Assert.True(Game.RunUntil(() => GameData.Items.HaveItemByItemId("w_ub_02"), 10f), "costume not made");
			// The cast throws if the stock is not a making stock.
			var recipe = (MakingStockPrototype)Def.stockDefinition.GetStockInfo("w_ub_02");
			Assert.Equal(money - recipe.price.actual, GameData.Account.money);
			// Only the recipe's first material is checked, taken to be mat_01.
			Assert.Equal(held - recipe.materials[0].qty, GameData.Materials.GetCnt("mat_01"));
		}

		// a cart of w_hr_02 and w_ft_02 as DesignShopPanel opens it (ItemPurchase sent for those left in it when it closes),
		// `use` done on it before the purchase; the costumes bought, `cost` the money they took
		static List<string> BuyFromCart(Action<CartPanel> use, out long cost)
		{
			Game.Enter();
			var stocks = new Dictionary<string, StockPrototypeBase> { ["w_hr_02"] = Def.stockDefinition.GetStockInfo("w_hr_02"), ["w_ft_02"] = Def.stockDefinition.GetStockInfo("w_ft_02") };
			long money = GameData.Account.money;
			List<CReward> bought = null;
			UI.Appear<CartPanel>(p => p.Init(stocks), p => new Packet.ItemPurchase(p.purchaseItemIds, false).Send(r => bought = r.rewards));
			CartPanel cart = Game.Appeared<CartPanel>(20f);
			use(cart);
			cart.OnClickPurchase();
			Assert.True(Game.RunUntil(() => bought != null, 10f), "costumes not bought");
			// The money taken, as the balance before minus the balance after.
			cost = money - GameData.Account.money;
			return bought.Select(r => r.GetCostumeId()).ToList();
		}

		// a cart of two costumes costs the sum of their prices
		[Fact]
		public void CartOfTwoCostumesCostsTheirSum()
		{
			long cost;
			Assert.Equal(new[] { "w_hr_02", "w_ft_02" }, BuyFromCart(cart => { }, out cost));
			Assert.Equal(Def.stockDefinition.GetStockInfo("w_hr_02").price.actual + Def.stockDefinition.GetStockInfo("w_ft_02").price.actual, cost);
		}

		// a cart row's remove takes its costume out of the cart: the other one alone is bought, for its own price
		[Fact]
		public void CartRowRemovedIsNotBought()
		{
			long cost;
			Assert.Equal(new[] { "w_ft_02" }, BuyFromCart(cart => cart.GetComponentsInChildren<CartListItemContext>().Single(r => r.data.stockId == "w_hr_02").OnClickRemove(), out cost));
			// Only w_ft_02's price is taken, so the removed costume cost nothing.
			Assert.Equal(Def.stockDefinition.GetStockInfo("w_ft_02").price.actual, cost);
		}

		// DyeConfirmPanel charges the dyeCost of the costume's type and grade and the server keeps the palette
		[Fact]
		public void DyeChargesTheCostumesDyeCost()
		{
			Game.Enter();
			CItem top = GameData.Items.GetItemByItemId("w_ub_01");
			var dye = new Dictionary<string, List<DyeConsumeInfo>> { [top.id] = new List<DyeConsumeInfo> { new DyeConsumeInfo { slotId = 0, paletteName = "red" } } };
			long money = GameData.Account.money;
			bool dyed = false;
			UI.Appear<DyeConfirmPanel>(p => p.Init(dye, r => dyed = true));
			Game.Appeared<DyeConfirmPanel>(20f).OnClickDye();
			Assert.True(Game.RunUntil(() => dyed, 10f), "not dyed");
			CostumePrototype costume = top.GetCostumePrototype();
			// costs is indexed by grade − 1: grade 1 is costs[0], and grade 3 is costs[2].
			Assert.Equal(money - Def.costumeDefinition.dyeCost[costume.type].costs[costume.grade - 1], GameData.Account.money);
			// Palettes are keyed by the slot id as a string.
			Assert.Equal("red", GameData.Items.GetItemById(top.id).palettes["0"]);
		}
	}
}
