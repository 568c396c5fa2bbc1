// Stand-in for the game server's rules of the player's assets: what a packet takes and gives (money, gem, tickets,
// energy and its timer, items and materials), computed from the kept state, the request and the definitions served.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed class Ledger
	{
		private readonly Server server;
		private readonly JObject state;

		public Ledger(Server server, JObject state)
		{
			this.server = server;
			this.state = state;
		}

		private JObject account
		{
			get { return state["account"] as JObject; }
		}

		private string characterId
		{
			get { return (string)state["characterId"]; }
		}

		private JArray Bag(string list)
		{
			return (JArray)(state[list][characterId] ?? (state[list][characterId] = new JArray()));
		}

		// the reply's data for this packet, computed; a packet the real server would refuse throws a Refusal
		public void Apply(string packetName, JObject request, JToken data)
		{
			switch (packetName)
			{
				case "Login":
					Login(data);
					break;
				case "ShopItemPurchase":
					ShopItemPurchase(request, data);
					break;
				case "ItemPurchase":
					ItemPurchase(request, data);
					break;
				case "ItemMake":
					ItemMake(request, data);
					break;
				case "MaterialSell":
					MaterialSell(request, data);
					break;
				case "DressDye":
					DressDye(request, data);
					break;
				case "SingleModeStageEnter":
					data["energy"] = UseEnergy("energyCostSingleMode");
					break;
				case "SingleModeClearCountCharge":
					SingleModeClearCountCharge(request, data);
					break;
				case "PictorialAppraisalDone":
					data["energy"] = (bool?)request["forTutorial"] == true ? Energy() : UseEnergy("energyCostPictorialAppraisal");
					break;
				case "LevelupPkgStart":
					account["mLevelupPkgInfo"] = new JObject { ["status"] = new JArray(server.Definition("stockDefinition_c")["levelupPkg"].Select(slot => false)) };
					data["mLevelupPkgInfo"] = account["mLevelupPkgInfo"].DeepClone();
					break;
				case "LevelupPkgRewardGet":
					LevelupPkgRewardGet(request, data);
					break;
				case "FamilyCreate":
					FamilyCreate(data);
					break;
				case "FamilyInfoGet":
					// a family the player made is answered as kept, with them its represent; in another they are a member
					JToken family = state["families"][(string)request["familyId"]];
					if (family != null)
					{
						data["family"] = family.DeepClone();
					}
					data["memberMap"][(string)state["accountId"]]["authType"] = family != null ? "represent" : "member";
					break;
				case "RankingGet":
					// the player's own place among the rows, when they are ranked
					var rows = ((JArray)data["rankingData"]).ToList();
					int mine = rows.FindIndex(row => (string)row["basicInfo"]["accountId"] == (string)state["accountId"]);
					data["myRankDelta"] = mine < 0 ? null : rows[mine]["basicInfo"]["rankDelta"].DeepClone();
					data["endRank"] = rows.Count;
					break;
				default:
					Template(data);
					break;
			}
		}

		// a new family of the player alone, for the familyDefinition's create cost; kept for FamilyInfoGet
		private void FamilyCreate(JToken data)
		{
			JObject delta = Delta();
			JToken cost = server.Definition("familyDefinition")["cost"]["create"];
			Move(delta, (string)cost["currency"], -Price(cost));
			var family = (JObject)data["newfamily"];
			family["_id"] = server.NewId();
			family["members"] = new JArray(new JObject { ["aId"] = state["accountId"] });
			family["memberCnt"] = 1;
			account["fId"] = family["_id"];
			var families = (JObject)state["families"];
			families[(string)family["_id"]] = family.DeepClone();
			data["assetDeltaInfo"] = delta;
		}

		// a slot's rewards of the level-up package, once, for a player who bought it (LevelupPkgStart)
		private void LevelupPkgRewardGet(JObject request, JToken data)
		{
			int slot = (int)request["slotIdx"];
			JArray status = account["mLevelupPkgInfo"]?["status"] as JArray;
			if (status == null || slot < 0 || slot >= status.Count || (bool)status[slot])
			{
				throw new Refusal(Refusal.RewardNotExist, "no level-up package reward " + slot);
			}
			status[slot] = true;
			var rewards = (JArray)server.Definition("stockDefinition_c")["levelupPkg"][slot]["rewards"];
			Give(rewards);
			data["mLevelupPkgInfo"] = account["mLevelupPkgInfo"].DeepClone();
			data["rewards"] = rewards;
		}

		// rewards the client applies itself (CReward.ApplyReward): the account's assets and energy kept the same
		private void Give(JArray rewards)
		{
			foreach (JToken reward in rewards)
			{
				string type = (string)reward["type"];
				if (type == "energy")
				{
					AddEnergy((int)reward["param"][0]);
				}
				else if (account[type] != null && account[type].Type == JTokenType.Integer)
				{
					account[type] = (int)account[type] + (int)reward["param"][0];
				}
			}
		}

		// another packet's template: the items it gives get new ids; its assetDeltaInfo moves the kept account, its amtInfo
		// is what the account then holds
		private void Template(JToken data)
		{
			if (account == null || !(data is JObject))
			{
				return;
			}
			foreach (JObject item in data.SelectTokens("$..item").OfType<JObject>().Where(i => i["itemId"] != null))
			{
				item["id"] = server.NewId();
			}
			if (!(data["assetDeltaInfo"]?["deltaInfo"] is JObject given))
			{
				return;
			}
			JObject delta = Delta();
			foreach (JProperty asset in given.Properties())
			{
				Move(delta, asset.Name, (int)asset.Value);
			}
			data["assetDeltaInfo"] = delta;
		}

		// the first Login's account is kept; a later one answers it as the packets left it
		private void Login(JToken data)
		{
			if (account == null)
			{
				state["account"] = data["account"].DeepClone();
				return;
			}
			JObject kept = (JObject)account.DeepClone();
			kept["id"] = data["account"]["id"];
			kept["name"] = data["account"]["name"];
			kept["energy"] = Energy();
			data["account"] = kept;
		}

		// shopItems: bought with their price currency; iapProducts: paid through billing, the gems and VIP exp given
		private void ShopItemPurchase(JObject request, JToken data)
		{
			JToken stock = server.Definition("stockDefinition_c")[(string)request["stockType"]]?[(string)request["defKey"]];
			if (stock == null)
			{
				throw new Refusal(Refusal.RewardNotExist, "no stock " + request["stockType"] + "/" + request["defKey"]);
			}
			JObject delta = Delta();
			string product = (string)stock["productType"];
			int count = (int)stock["count"];
			if (stock["price"] != null)
			{
				Move(delta, (string)stock["price"]["currency"], -Price(stock["price"]));
			}
			account["vipExp"] = (int)account["vipExp"] + ((int?)stock["vipExp"] ?? 0);
			if (product == "energy")
			{
				data["energy"] = AddEnergy(count);
			}
			else if (count > 0)
			{
				Move(delta, product, count);
			}
			data["assetDeltaInfo"] = delta;
			data["vipExp"] = account["vipExp"];
			data["repurchaseInfos"] = account["repurchaseInfos"];
			data["rewards"] = new JArray(new JObject { ["type"] = product, ["param"] = new JArray(count) });
		}

		// a cart of costumes: each stock's price taken, each costume given (free: the tutorial's one purchase)
		private void ItemPurchase(JObject request, JToken data)
		{
			JObject delta = Delta();
			var rewards = new JArray();
			foreach (string stockId in (JArray)request["stockIds"])
			{
				JToken stock = Stock(stockId);
				if ((bool?)request["isTutorial"] != true)
				{
					Move(delta, (string)stock["price"]["currency"], -Price(stock["price"]));
				}
				rewards.Add(Costume(stockId));
			}
			data["rewards"] = rewards;
			data["assetDeltaInfo"] = delta;
		}

		// cnt costumes made from the recipe (mStockList): its price and materials, cnt times
		private void ItemMake(JObject request, JToken data)
		{
			string itemId = (string)request["itemId"];
			int cnt = Math.Max(1, (int?)request["cnt"] ?? 1);
			JToken recipe = server.Definition("stockDefinition_" + state["gender"])["mStockList"]?[itemId];
			if (recipe == null)
			{
				throw new Refusal(Refusal.RewardNotExist, "no recipe " + itemId);
			}
			JObject delta = Delta();
			if ((bool?)request["isTutorial"] != true)
			{
				Move(delta, (string)recipe["price"]["currency"], -Price(recipe["price"]) * cnt);
			}
			var used = new JArray();
			foreach (JToken need in (recipe["materials"] as JArray) ?? new JArray())
			{
				JObject material = Bag("materials").OfType<JObject>().FirstOrDefault(m => (string)m["materialId"] == (string)need["materialId"]);
				int left = (material == null ? 0 : (int)material["cnt"]) - (int)need["qty"] * cnt;
				if (left < 0)
				{
					throw new Refusal(Refusal.NotEnough, "not enough " + need["materialId"]);
				}
				material["cnt"] = left;
				used.Add(material.DeepClone());
			}
			data["rewards"] = new JArray(Enumerable.Range(0, cnt).Select(i => Costume(itemId)));
			data["assetDeltaInfo"] = delta;
			data["materials"] = used;
		}

		// the material's sellPrice for each one sold (what is left leaves the bag after the reply)
		private void MaterialSell(JObject request, JToken data)
		{
			string materialId = (string)request["materialId"];
			int cnt = (int)request["cnt"];
			JObject material = Bag("materials").OfType<JObject>().FirstOrDefault(m => (string)m["materialId"] == materialId);
			if (cnt <= 0 || material == null || (int)material["cnt"] < cnt)
			{
				throw new Refusal(Refusal.NotEnough, "not enough " + materialId);
			}
			int price = (int)server.Definition("costumeMaterialDefinition")["materials"][materialId]["sellPrice"] * cnt;
			data["reward"] = new JObject { ["type"] = "money", ["param"] = new JArray(price) };
			Give(new JArray(data["reward"]));
		}

		// each costume's palettes set by slot, for the dyeCost of its type and grade
		private void DressDye(JObject request, JToken data)
		{
			JObject costumes = server.Definition("costumeDefinition");
			int cost = 0;
			var changed = new JArray();
			foreach (JProperty dye in ((JObject)request["dyeComsumes"]).Properties())
			{
				JObject item = Bag("items").OfType<JObject>().FirstOrDefault(i => (string)i["id"] == dye.Name);
				if (item == null)
				{
					throw new Refusal(Refusal.RewardNotExist, "no item " + dye.Name);
				}
				JToken costume = costumes["costumes"][(string)item["itemId"]];
				cost += (int)costumes["dyeCost"][(string)costume["type"]]["costs"][(int)costume["grade"] - 1];
				var palettes = (JObject)(item["palettes"] as JObject ?? (item["palettes"] = new JObject()));
				foreach (JToken slot in (JArray)dye.Value)
				{
					palettes[(string)slot["slotId"]] = slot["paletteName"];
				}
				changed.Add(item.DeepClone());
			}
			JObject delta = Delta();
			Move(delta, "money", -cost);
			data["changedItems"] = changed;
			data["assetDeltaInfo"] = delta;
		}

		// a stage's clear count reset for the next price of clearCountResetPrice, as many times a day as the VIP level allows
		// (the reset itself is SingleMode's, before the reply)
		private void SingleModeClearCountCharge(JObject request, JToken data)
		{
			string pk = ((int)request["chapterIdx"] * 10000 + (int)request["npcIdx"] * 100 + (int)request["stageNum"]).ToString();
			int resets = (int?)state["singleResetCounts"][characterId]?[pk] ?? 0;
			if (resets > (int)VipReward()["clearCountResetCnt"])
			{
				throw new Refusal(Refusal.NotEnough, "no clear count reset left");
			}
			JArray prices = (JArray)server.Definition("singleModeDefinition_" + state["gender"])["clearCountResetPrice"];
			JObject delta = Delta();
			Move(delta, "gem", -(int)prices[Math.Min(prices.Count - 1, resets - 1)]);
			data["assetDeltaInfo"] = delta;
		}

		// a stock of the selected character's gender (normal, make, bundle) or a special one
		private JToken Stock(string stockId)
		{
			JObject stocks = server.Definition("stockDefinition_" + state["gender"]);
			JToken stock = new[] { "nStockList", "mStockList", "bStockList" }.Select(list => stocks[list]?[stockId]).FirstOrDefault(s => s != null)
				?? server.Definition("stockDefinition_c")["sStockList"]?[stockId];
			if (stock == null)
			{
				throw new Refusal(Refusal.RewardNotExist, "no stock " + stockId);
			}
			return stock;
		}

		// a price as PricePrototype.AdjustedPrice makes it: gems as they are, other currencies with the VIP level's discount
		private int Price(JToken price)
		{
			float actual = (float)price["actual"];
			if ((string)price["currency"] == "gem")
			{
				return (int)actual;
			}
			return (int)Math.Round(actual * (100f - (float)VipReward()["discount"]) / 100f, MidpointRounding.ToEven);
		}

		// a costume given to the selected character (the reply's rewards go into the bag)
		private JObject Costume(string itemId)
		{
			return new JObject
			{
				["type"] = "costume",
				["param"] = new JArray(itemId),
				["item"] = new JObject { ["id"] = server.NewId(), ["characterId"] = characterId, ["itemId"] = itemId, ["cnt"] = 1 },
			};
		}

		private static JObject Delta()
		{
			return new JObject { ["deltaInfo"] = new JObject(), ["amtInfo"] = new JObject() };
		}

		// moves an asset of the account by delta, noted in the reply's assetDeltaInfo; refused when it would go below 0
		private void Move(JObject delta, string asset, int by)
		{
			int have = (int?)account[asset] ?? 0;
			if (have + by < 0)
			{
				throw new Refusal(Refusal.NotEnough, "not enough " + asset);
			}
			account[asset] = have + by;
			delta["deltaInfo"][asset] = ((int?)delta["deltaInfo"][asset] ?? 0) + by;
			delta["amtInfo"][asset] = have + by;
		}

		// the membership's prototype of the account's VIP level (CAccount.GetVipLevel)
		private JToken VipReward()
		{
			var levels = (JArray)server.Definition("membershipDefinition")["vipReward"];
			int exp = (int?)account["vipExp"] ?? 0;
			int level = Math.Max(1, levels.Count(l => (int)l["vipExp"] <= exp));
			return levels[level - 1];
		}

		// the energy now: one more each energyRechargeSec since lastUpdate, up to the VIP level's maxEnergy (kept so)
		private JObject Energy()
		{
			JObject energy = (JObject)account["energy"];
			int max = (int)VipReward()["maxEnergy"];
			int recharge = (int)server.Definition("generalDefinition")["energy"]["energyRechargeSec"];
			int value = (int)energy["value"];
			DateTime last = Time(energy["lastUpdate"]);
			DateTime now = DateTime.UtcNow;
			if (value < max && recharge > 0)
			{
				int grown = (int)((now - last).TotalSeconds / recharge);
				value = Math.Min(max, value + grown);
				last = value >= max ? now : last.AddSeconds(grown * recharge);
			}
			account["energy"] = energy = new JObject { ["value"] = value, ["lastUpdate"] = last.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture) };
			return (JObject)energy.DeepClone();
		}

		// the energy after the generalDefinition's cost of that name; a full one starts its timer now
		private JObject UseEnergy(string costName)
		{
			int cost = (int)server.Definition("generalDefinition")["energy"][costName];
			JObject energy = Energy();
			if ((int)energy["value"] < cost)
			{
				throw new Refusal(Refusal.NotEnough, "not enough energy");
			}
			if ((int)energy["value"] >= (int)VipReward()["maxEnergy"])
			{
				energy["lastUpdate"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
			}
			energy["value"] = (int)energy["value"] - cost;
			account["energy"] = energy;
			return (JObject)energy.DeepClone();
		}

		// the energy with count more (over the max if so bought)
		private JObject AddEnergy(int count)
		{
			JObject energy = Energy();
			energy["value"] = (int)energy["value"] + count;
			account["energy"] = energy;
			return (JObject)energy.DeepClone();
		}

		private static DateTime Time(JToken token)
		{
			if (token.Type == JTokenType.Date)
			{
				return ((DateTime)token).ToUniversalTime();
			}
			return DateTime.Parse((string)token, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}
	}
}
