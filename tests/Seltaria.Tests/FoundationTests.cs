using System;
using System.Collections.Generic;
using Xunit;

namespace Seltaria.Tests
{
	// The foundation the jobs rest on: definitions, JSON, the account's assets, the item bag, VIP level, the server clock.
	public class FoundationTests
	{
		[Fact]
		public void DefinitionGetFillsTheTablesTheCallersRead()
		{
			// Fresh, empty tables go in before loading, so the assertions below can only pass if
			// LoadDefinitions filled them, not if an earlier test left them filled.
			Def.costumeDefinition = new CCostumeDefinition();
			Def.stringTable = new StringTable();
			Def.membershipDefinition = new CMembershipDefinition();

			Game.LoadDefinitions();

			CostumePrototype hair = Def.costumeDefinition.costumes["w_hr_02"];
			Assert.Equal("hr", hair.type);
			Assert.Equal(Gender.w, hair.gender);
			Assert.Equal(2, hair.grade);
			Assert.Equal("Select a character", ST.Get("CharacterSelect"));
			Assert.Equal(100, Def.membershipDefinition.vipReward[1].vipExp);
			Assert.Equal(10, Def.membershipDefinition.vipReward[1].achieveRewards[0].GetPureAmount());
		}

		[Fact]
		public void WholeNumbersInObjectSlotsComeBackAsInt()
		{
			var rewards = JsonMapper.Deserialize<List<CReward>>(
				"[{\"type\":\"money\",\"param\":[150]},{\"type\":\"material\",\"param\":[\"mat_01\",3]}]");
			Assert.Equal(150, rewards[0].GetPureAmount());
			Assert.Equal(150, rewards[0].GetDisplayAmount(false, null));
			Assert.Equal("mat_01", rewards[1].GetMaterialId());
			Assert.Equal(3, rewards[1].GetPureAmount());

			// 5000000000 exceeds int.MaxValue (2147483647), so it must come back as long, while 7
			// fits and comes back as int.
			var map = JsonMapper.Deserialize<Dictionary<string, object>>("{\"n\":7,\"big\":5000000000,\"f\":1.5,\"s\":\"x\"}");
			Assert.IsType<int>(map["n"]);
			Assert.IsType<long>(map["big"]);
			Assert.IsType<double>(map["f"]);
			Assert.Equal("x", map["s"]);
		}

		[Fact]
		public void AssetDeltaOfAReplySetsTheAmounts()
		{
			Game.Start();
			GameData.Account = JsonMapper.Deserialize<CAccount>("{\"id\":\"seltaria1\",\"money\":100,\"gem\":5,\"ctMoney\":4}");
			int moneyDelta = 0;
			GameData.Account.OnChangeMoney += d => moneyDelta = d;
			// The amounts in amtInfo win over the deltas. ctMoney is 4 with a delta of -9 and an
			// amount of -5, yet the test expects 0, so a negative amount is held at zero. The
			// money event gets the delta, -30, not the new amount.
			var reply = JsonMapper.Deserialize<Packet.ShopItemPurchase.ReceiveData>(
				"{\"assetDeltaInfo\":{\"deltaInfo\":{\"money\":-30,\"gem\":2,\"ctMoney\":-9},\"amtInfo\":{\"money\":70,\"gem\":7,\"ctMoney\":-5}},\"vipExp\":0}");

			GameData.Account.ApplyAssetDeltaInfo(reply.assetDeltaInfo, GetUseType.Purchase);

			Assert.Equal(70, GameData.Account.money);
			Assert.Equal(-30, moneyDelta);
			Assert.Equal(7, GameData.Account.gem);
			Assert.Equal(0, GameData.Account.ctMoney);
			// The check passes at exactly the held amount (70 of 70) and fails one above it (8
			// against 7 gems).
			Assert.True(GameData.EnsureAssetEnough(Currency.money, 70));
			Assert.False(GameData.EnsureAssetEnough(Currency.gem, 8));
		}

		[Fact]
		public void ItemBagAddsCountsReplacesExpiredAndRemoves()
		{
			Game.LoadDefinitions();
			GameData.Account = new CAccount { id = "seltaria1" };
			GameData.Character = new CCharacter { id = "c1", gender = Gender.w };
			// as CharacterSelect's reply fills it: one hair, one top long expired
			var select = JsonMapper.Deserialize<Packet.CharacterSelect.ReceiveData>(
				"{\"items\":[{\"id\":\"it1\",\"itemId\":\"w_hr_01\",\"cnt\":1},{\"id\":\"it2\",\"itemId\":\"w_ub_01\",\"cnt\":1,\"expireAt\":\"2001-01-01T00:00:00Z\"}]}");
			// The top it2 expired in 2001, so Initialize leaves it out, as the HaveItemByItemId
			// check further down shows.
			GameData.Items.Initialize(select.items);
			int changes = 0;
			GameData.Items.OnItemInvectoryChanged += () => changes++;

			GameData.Items.Add(new CItem { id = "it3", itemId = "w_hr_01", cnt = 1 });
			Assert.Equal(2, GameData.Items.GetItemCnt("w_hr_01"));
			Assert.Equal(1, changes);
			Assert.False(GameData.Items.HaveItemByItemId("w_ub_01"));
			// a costume bought in the shop, as the reward of ShopItemPurchase brings it
			CReward.ApplyRewards(JsonMapper.Deserialize<List<CReward>>(
				"[{\"type\":\"costume\",\"param\":[\"w_ub_01\"],\"item\":{\"id\":\"it4\",\"itemId\":\"w_ub_01\",\"cnt\":1}}]"), RewardFromType.Shop);
			Assert.True(GameData.Items.HaveItemByItemId("w_ub_01"));
			Assert.Equal(2, GameData.Items.Count);
			Assert.False(GameData.Items.IsNewCostumeId("w_ub_01"));
			GameData.Items.Add(new CItem { id = "it5", itemId = "w_lb_01", cnt = 1 });
			Assert.True(GameData.Items.IsNewCostumeId("w_lb_01"));

			// The counter is zeroed so that only the removal is counted.
			changes = 0;
			GameData.Items.RemoveItem("w_hr_01");
			Assert.False(GameData.Items.HaveItemByItemId("w_hr_01"));
			Assert.Equal(1, changes);
		}

		[Fact]
		public void VipLevelFollowsVipExpOverTheMembershipTable()
		{
			Game.LoadDefinitions();
			GameData.Account = new CAccount();
			GameData.Account.BindGetter();
			var levels = new List<int>();
			var autoPlay = new List<bool>();
			var maxEnergy = new List<int>();
			// The expected values follow from vipReward[1].vipExp being 100. 99 stays at level 1,
			// 100 reaches level 2, and 100000 still gives 2. Auto play and max energy (50 to 60)
			// switch at the same point.
			foreach (int exp in new[] { 0, 99, 100, 100000 })
			{
				GameData.Account.vipExp = exp;
				levels.Add(GameData.VipLevel);
				autoPlay.Add(GameData.CanAutoPlay);
				maxEnergy.Add(GameData.Account.energy.GetMaxValue());
			}
			Assert.Equal(new List<int> { 1, 1, 2, 2 }, levels);
			Assert.Equal(new List<bool> { false, false, true, true }, autoPlay);
			Assert.Equal(new List<int> { 50, 50, 60, 60 }, maxEnergy);
		}

		[Fact]
		public void ServerTimeMovesTheSynchronisedClocks()
		{
			try
			{
				// The server clock is set one hour ahead in milliseconds, and the checks allow
				// about five seconds either side. SyncNow runs 9 hours ahead of SyncUtcNow.
				Util.SetServerTime(Util.GetJavaScriptTimestamp() + 3600 * 1000L);
				TimeSpan ahead = Util.SyncUtcNow - DateTime.UtcNow;
				Assert.InRange(ahead.TotalSeconds, 3595, 3605);
				Assert.InRange((Util.SyncNow - Util.SyncUtcNow).TotalHours, 8.999, 9.001);
				Assert.InRange(Util.GetCurrentJavascriptTimestamp() - Util.GetJavaScriptTimestamp(), 3595000L, 3605000L);
			}
			finally
			{
				// Setting the time back to the local clock keeps later tests from running an hour
				// ahead, even when an assertion fails.
				Util.SetServerTime(Util.GetJavaScriptTimestamp());
			}
		}
	}
}
