// Stand-in for the game server's rules of the player's assets: what a packet takes and gives (money, gem, tickets,
// energy and its timer, items and materials; the family the player made, its members and their ranks), computed from the
// kept state, the request and the definitions served.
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
		private readonly Random random = new Random();
		// the player's boasts the family chat delivered this run
		private readonly HashSet<string> deliveredBoasts = new HashSet<string>();
		// the family ranks, low to high (CFamily.FamilyAuthType)
		private static readonly string[] FamilyAuths = { "member", "elder", "represent" };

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
					FamilyInfoGet(request, data);
					break;
				case "FamilyJoinAccept":
				case "FamilyMemberAuthChange":
				case "FamilyMemberKick":
					FamilyMemberChange(packetName, request);
					break;
				case "RankingGet":
					// the player's own place among the rows, when they are ranked
					var rows = ((JArray)data["rankingData"]).ToList();
					int mine = rows.FindIndex(row => (string)row["basicInfo"]["accountId"] == (string)state["accountId"]);
					data["myRankDelta"] = mine < 0 ? null : rows[mine]["basicInfo"]["rankDelta"].DeepClone();
					data["endRank"] = rows.Count;
					break;
				case "AuditionPlayCntGet":
					AuditionPlayCntGet(request, data);
					break;
				case "AuditionEnter":
					AuditionEnter(request, data);
					break;
				case "AuditionClear":
					AuditionClear(request, data);
					break;
				case "AuditionRankRefresh":
					data["rank"] = AuditionRank((string)request["adId"], characterId);
					data["totalUserCnt"] = Board((string)request["adId"]).Count;
					break;
				case "AuditionPlayCntReset":
					AuditionPlayCntReset(request, data);
					break;
				case "PictorialSend":
					PictorialSend(request, data);
					break;
				case "PictorialSetRepresent":
					account["pictorialInfo"] = data["pictorialInfo"].DeepClone();
					break;
				case "PictorialMyListGet":
					// the photos kept for the player, by slot
					data["pictorialInfo"] = account["pictorialInfo"]?.DeepClone() ?? new JObject { ["representIdx"] = -1 };
					data["pictorialUrls"] = new JObject(((JObject)state["pictorials"]).Properties().Select(p => new JProperty(p.Name, PhotoUrl((string)state["accountId"], p.Name))));
					break;
				case "PictorialAppraisalDone":
					PictorialAppraisalDone(request, data);
					break;
				case "PictorialAppraisedHistoryGet":
					// the appraisals kept, each with its assessor's name
					data["appraisedHistory"] = state["appraisals"].DeepClone();
					data["nameMap"] = new JObject { [(string)state["accountId"]] = state["accountName"] };
					break;
				case "KakaoShareRewardGet":
					KakaoShareRewardGet(request, data);
					break;
				case "FriendRouletteGet":
					FriendRouletteGet(data);
					break;
				case "FriendRoulettePresent":
					FriendRoulettePresent(request, data);
					break;
				case "MessengerRewardGet":
					MessengerRewardGet(request, data);
					break;
				case "EventRewardGet":
					EventRewardGet(request, data);
					break;
				case "QuizEventSelect":
					QuizEventSelect(request, data);
					break;
				case "CharacterSelect":
					data["eventInfos"] = new JArray(((JObject)state["events"]).Properties().Select(p => p.Value.DeepClone()));
					break;
				case "MissionUpdate":
					MissionUpdate(data);
					break;
				case "MissionRewardGetAll":
					var missions = (JObject)server.Definition("missionDefinition")["missions"];
					MissionRewards(missions.Properties().Where(m => (string)m.Value["tab"] == (string)request["tab"]).Select(m => m.Name), data);
					break;
				case "LuckyBoxSlotUpdate":
					LuckyBoxSlotUpdate(request, data);
					break;
				case "LuckyBoxShopItemPurchase":
					LuckyBoxShopItemPurchase(data);
					break;
				case "RouletteRewardGet":
					RouletteRewardGet(request, data);
					break;
				case "CostumeSetRewardRequest":
					CostumeSetRewardRequest(request, data);
					break;
				case "SpecialBoxPurchase":
					SpecialBoxPurchase(request, data);
					break;
				case "QuizEventBoxPurchase":
				case "DropEventBoxPurchase":
					EventBoxPurchase(request, data);
					break;
				case "QuizEventTicketPurchase":
					EventTicketPurchase(request, data);
					break;
				case "EventTokenCombine":
					EventTokenCombine(request, data);
					break;
				case "CoupleEventEnter":
					CoupleEventEnter(request, data);
					break;
				case "CoupleEventClear":
					CoupleEventClear(request, data);
					break;
				case "EventItemPurchase":
					EventItemPurchase(request, data);
					break;
				case "BrandNewSetEventRewardGet":
					BrandNewSetEventRewardGet(request, data);
					break;
				case "EnqueteSelect":
					EnqueteSelect(request);
					break;
				case "EnqueteResultGet":
					data["rankMap"] = EnqueteDay(account["selectedEnqueteDT"])["votes"].DeepClone();
					break;
				case "EnqueteRewardGet":
					EnqueteRewardGet(request, data);
					break;
				case "FamilyJoin":
					FamilyJoin(request, data);
					break;
				case "FamilyLeave":
					account["fId"] = null;
					break;
				case "FamilySendBoast":
					FamilySendBoast(request, data);
					break;
				case "FamilySendCelebrate":
					FamilySendCelebrate(request, data);
					break;
				case "FamilyGetMsg":
					FamilyBoasts(request, data);
					break;
				case "FamilyBoxRewardGet":
					FamilyBoxRewardGet(data);
					break;
				default:
					Template(data);
					break;
			}
		}

		// a roll of the roulette the player is rewarded for sending, or of one a message holds (then claimed): a slot of the
		// rouletteDefinition's rewards drawn at random, what it gives kept
		private void RouletteRewardGet(JObject request, JToken data)
		{
			string messageId = (string)request["messengerRewardId"];
			JToken held = messageId == null ? null : state["messengerRewards"][messageId];
			string rId = messageId == null ? (string)request["rIdForSendReward"] : (string)held?["param"]?[0];
			var rewards = server.Definition("rouletteDefinition")["roulettes"][rId ?? ""]?["rewards"] as JArray;
			if (rewards == null || rewards.Count == 0)
			{
				throw new Refusal(Refusal.RewardNotExist, "no roulette " + rId);
			}
			if (held != null)
			{
				((JObject)state["messengerRewards"]).Remove(messageId);
				((JArray)state["claimed"]).Add(messageId);
			}
			int slot = random.Next(rewards.Count);
			Give(new JArray(rewards[slot].DeepClone()));
			data["choosedRouletteResult"] = slot;
			data["reward"] = rewards[slot].DeepClone();
		}

		// a completed set's rewards (its collectionDefinition entry), once a character: the claim kept with the character
		private void CostumeSetRewardRequest(JObject request, JToken data)
		{
			string setId = (string)request["setId"];
			var claims = state["characters"].FirstOrDefault(c => (string)c["id"] == characterId)?["getSetRewardList"] as JArray;
			var rewards = server.Definition("collectionDefinition")["setList"][setId ?? ""]?["rewards"] as JArray;
			if (claims == null || rewards == null || claims.Any(c => (string)c == setId))
			{
				throw new Refusal(Refusal.RewardNotExist, "no set reward " + setId);
			}
			claims.Add(setId);
			Give(rewards);
			data["rewards"] = rewards;
		}

		// the plays of each character in the audition of its gender (AuditionEnter counts them)
		private void AuditionPlayCntGet(JObject request, JToken data)
		{
			var counts = new JObject();
			foreach (string id in (request["characterIds"] as JArray) ?? new JArray())
			{
				JToken character = state["characters"].FirstOrDefault(c => (string)c["id"] == id);
				string adId = (string)request["adId_" + (character?["gender"] ?? "w")];
				if (adId != null && state["auditionPlays"][adId]?[id] != null)
				{
					counts[id] = state["auditionPlays"][adId][id];
				}
			}
			data["playCntMap"] = counts;
		}

		// one more play of the auditionDefinition's playCnt; the other entrants are those of the audition's board that are not
		// the player's, five at most, the board filled up with new ones dressed from the costume definition
		private void AuditionEnter(JObject request, JToken data)
		{
			string adId = (string)request["adId"];
			JObject definition = server.Definition("auditionDefinition");
			var plays = (JObject)(state["auditionPlays"][adId] ?? (state["auditionPlays"][adId] = new JObject()));
			int played = (int?)plays[characterId] ?? 0;
			if (played >= (int)definition["playCnt"])
			{
				throw new Refusal(Refusal.NotEnough, "no audition play left");
			}
			plays[characterId] = played + 1;
			JObject board = Board(adId);
			var mine = new HashSet<string>(state["characters"].Select(c => (string)c["id"]));
			var others = board.Properties().Where(p => !mine.Contains(p.Name)).OrderBy(p => random.Next()).Take(5).Select(p => p.Value["costumes"]).ToList();
			while (others.Count < 5)
			{
				JArray costumes = Outfit();
				int score = costumes.Sum(id => server.Definition("costumeDefinition")["costumes"][(string)id]["stats"].Sum(stat => (int)stat["val"]));
				board["rival" + board.Count] = new JObject { ["score"] = score, ["costumes"] = costumes };
				others.Add(costumes);
			}
			data["otherCostumesList"] = new JArray(others.Select(c => c.DeepClone()));
		}

		// a costume of each type of the selected character's gender, drawn at random (an entrant of the stand-in's own)
		private JArray Outfit()
		{
			var costumes = ((JObject)server.Definition("costumeDefinition")["costumes"]).Properties()
				.Where(c => (string)c.Value["gender"] == (string)state["gender"] && (string)c.Value["type"] != "face");
			return new JArray(costumes.GroupBy(c => (string)c.Value["type"]).Select(type => type.ElementAt(random.Next(type.Count())).Name));
		}

		// the play's score added to the character's entry; its rank among the entrants of the audition
		private void AuditionClear(JObject request, JToken data)
		{
			string adId = (string)request["adId"];
			JObject board = Board(adId);
			int score = ((int?)board[characterId]?["score"] ?? 0) + (int)request["score"];
			board[characterId] = new JObject { ["score"] = score, ["costumes"] = request["costumeIds"] };
			data["rank"] = AuditionRank(adId, characterId);
			data["totalCnt"] = board.Count;
		}

		// 1 + the entrants scoring more than the character; -1 when it has not entered
		private int AuditionRank(string adId, string entrant)
		{
			JObject board = Board(adId);
			if (board[entrant] == null)
			{
				return -1;
			}
			return 1 + board.Properties().Count(p => (int)p.Value["score"] > (int)board[entrant]["score"]);
		}

		private JObject Board(string adId)
		{
			return (JObject)(state["auditions"][adId] ?? (state["auditions"][adId] = new JObject()));
		}

		// the character's plays back to none, for the auditionDefinition's reset cost in gems, once they are used up
		private void AuditionPlayCntReset(JObject request, JToken data)
		{
			JObject definition = server.Definition("auditionDefinition");
			JToken plays = state["auditionPlays"][(string)request["adId"]];
			if (plays == null || ((int?)plays[(string)request["characterId"]] ?? 0) < (int)definition["playCnt"])
			{
				throw new Refusal(Refusal.RewardNotExist, "audition plays left");
			}
			JObject delta = Delta();
			Move(delta, "gem", -(int)definition["cost"]["reset"]);
			plays[(string)request["characterId"]] = 0;
			data["assetDeltaInfo"] = delta;
		}

		// the photo kept in its slot, for the pictorialDefinition's tickets a shot
		private void PictorialSend(JObject request, JToken data)
		{
			int tickets = (int)account["ptTicket"] - (int)server.Definition("pictorialDefinition")["ptTicketCountForTakeShoot"];
			if (tickets < 0)
			{
				throw new Refusal(Refusal.NotEnough, "no pictorial ticket");
			}
			account["ptTicket"] = tickets;
			string index = (string)request["index"];
			state["pictorials"][index] = new JObject { ["gender"] = request["gender"], ["jpg"] = request["encodedJPG"] };
			data["ptTicket"] = tickets;
			data["ptUrl"] = PhotoUrl((string)state["accountId"], index);
		}

		private string PhotoUrl(string accountId, string index)
		{
			return "http://127.0.0.1:" + server.httpPort + "/pictorial/" + Uri.EscapeDataString(accountId) + "/" + index + ".jpg";
		}

		// the photo of /pictorial/{accountId}/{index}.jpg: the player's kept one; one of another player (the stand-in keeps
		// none of theirs) is a blank image; null when the player has none in that slot
		public byte[] Photo(string accountId, string index)
		{
			if (accountId != (string)state["accountId"])
			{
				return Convert.FromBase64String(BlankPhoto);
			}
			JToken photo = state["pictorials"][index];
			return photo == null ? null : Convert.FromBase64String((string)photo["jpg"]);
		}

		// a 1x1 PNG
		private const string BlankPhoto = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==";

		// the appraisal's energy and the pictorialDefinition's appraisal rewards; the appraisal is kept for the history
		private void PictorialAppraisalDone(JObject request, JToken data)
		{
			bool tutorial = (bool?)request["forTutorial"] == true;
			data["energy"] = tutorial ? Energy() : UseEnergy("energyCostPictorialAppraisal");
			var rewards = (JArray)(server.Definition("pictorialDefinition")["rewards"]?["appraisal"] ?? new JArray());
			Give(rewards);
			data["rewards"] = rewards;
			if (!tutorial)
			{
				((JArray)state["appraisals"]).Add(new JObject
				{
					["id"] = server.NewId(),
					["assessor"] = state["accountId"],
					["participants"] = new JArray(((JArray)request["infos"] ?? new JArray()).Select(info => new JObject { ["accountId"] = info["accountId"], ["gender"] = info["gender"], ["index"] = info["index"] })),
				});
			}
		}

		// a share counted in the generalDefinition's daily quota of its kind and its wait for the same friend; the
		// rewardDefinition's share reward of the day while its dayLimit is not reached
		private void KakaoShareRewardGet(JObject request, JToken data)
		{
			string kind = ((string)request["type"]).ToLowerInvariant();
			JToken limits = server.Definition("generalDefinition")["kakaoMsgQuota"];
			string name = char.ToUpperInvariant(kind[0]) + kind.Substring(1);
			var quota = (JObject)state["kakaoSendQuota"];
			var info = (JObject)(quota[kind + "Info"] as JObject ?? (quota[kind + "Info"] = new JObject { ["sendMap"] = new JObject() }));
			string friend = (string)request["kakaoId"] ?? "";
			JToken last = info["sendMap"][friend];
			if (Counted(info["cnt"]) >= (int)limits["daily" + name + "Quota"])
			{
				throw new Refusal(Refusal.NotEnough, "daily kakao quota used");
			}
			if (last != null && Time(last).AddMinutes((int)limits["same" + name + "QuotaMin"]) > DateTime.UtcNow)
			{
				throw new Refusal(Refusal.NotEnough, "sent to " + friend + " a short while ago");
			}
			info["sendMap"][friend] = Now();
			info["cnt"] = Daily(info["cnt"]);
			var shares = (JArray)server.Definition("rewardDefinition")["rewardByKakaoShare"];
			JToken share = shares[DateTime.UtcNow.DayOfYear % shares.Count];
			data["reward"] = null;
			if (Counted(account["kakaoShareCntInfo"]) < (int)share["dayLimit"])
			{
				account["kakaoShareCntInfo"] = Daily(account["kakaoShareCntInfo"]);
				data["reward"] = share["reward"];
				Give(new JArray(share["reward"]));
			}
			data["kakaoShareCntInfo"] = account["kakaoShareCntInfo"]?.DeepClone();
			data["kakaoSendQuota"] = quota.DeepClone();
		}

		// a DailyInitValue one more than counted today
		private JObject Daily(JToken counted)
		{
			return new JObject { ["value"] = Counted(counted) + 1, ["lastDtm"] = Now(), ["dailyInitHour"] = null };
		}

		// a DailyInitValue's count today (DailyInitValue.GetCurrentValue: none when last counted on an earlier day)
		private int Counted(JToken counted)
		{
			return counted == null || Day(Time(counted["lastDtm"])) != Day(DateTime.UtcNow) ? 0 : (int)counted["value"];
		}

		// the KST day of a UTC time, a day starting at the generalDefinition's dailyInitHour (Util.GetDayDiffBasedOnZeroKST)
		private DateTime Day(DateTime utc)
		{
			return Kst(utc).AddHours(-(int)server.Definition("generalDefinition")["dailyInitHour"]).Date;
		}

		// the server's local (KST) time of a UTC time, as Util.GetServerLocalDateTime
		private static DateTime Kst(DateTime utc)
		{
			return utc.AddMinutes(9 * 60);
		}

		// the template's roulettes added to the player's, once a day
		private void FriendRouletteGet(JToken data)
		{
			var info = (JObject)(account["rouletteInfo"] ?? (account["rouletteInfo"] = new JObject { ["roulettes"] = new JObject() }));
			if (info["lastGetDtm"] != null && Day(Time(info["lastGetDtm"])) == Day(DateTime.UtcNow))
			{
				throw new Refusal(Refusal.RewardNotExist, "roulettes got today");
			}
			var roulettes = (JObject)(info["roulettes"] ?? (info["roulettes"] = new JObject()));
			foreach (JToken reward in (JArray)data["rewards"])
			{
				roulettes[(string)reward["param"][0]] = ((int?)roulettes[(string)reward["param"][0]] ?? 0) + (int)reward["param"][1];
			}
			info["lastGetDtm"] = Now();
			info["sendableDtmMap"] = info["sendableDtmMap"] ?? new JObject();
			data["rouletteInfo"] = info.DeepClone();
		}

		// one of the player's roulettes to a friend, who can be sent another from the next day's start
		// (CRouletteInventory.GetNextRouletteAvailableTime: the generalDefinition's dailyInitHour)
		private void FriendRoulettePresent(JObject request, JToken data)
		{
			string rId = (string)request["rId"];
			string friend = (string)request["toAccountId"];
			JObject info = account["rouletteInfo"] as JObject;
			int have = (int?)info?["roulettes"]?[rId] ?? 0;
			JToken sendable = info?["sendableDtmMap"]?[friend];
			if (have < 1)
			{
				throw new Refusal(Refusal.NotEnough, "no roulette " + rId);
			}
			if (sendable != null && Time(sendable) > DateTime.UtcNow)
			{
				throw new Refusal(Refusal.NotEnough, "sent to " + friend + " today");
			}
			info["roulettes"][rId] = have - 1;
			var map = (JObject)(info["sendableDtmMap"] as JObject ?? (info["sendableDtmMap"] = new JObject()));
			int hour = (int)server.Definition("generalDefinition")["dailyInitHour"];
			DateTime next = Day(DateTime.UtcNow).AddDays(1).AddHours(hour).AddMinutes(-9 * 60);
			map[friend] = next.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
			data["rouletteInfo"] = info.DeepClone();
		}

		// the reward of a message the server delivered (its rewardInfo), or of an SDK gift, once
		private void MessengerRewardGet(JObject request, JToken data)
		{
			string id = (string)request["messengerRewardId"];
			var given = (JObject)state["messengerRewards"];
			JToken reward = given[id] ?? server.Gift((int?)request["seltariaId"] ?? 0);
			if (reward == null || ((JArray)state["claimed"]).Any(c => (string)c == id))
			{
				throw new Refusal(Refusal.RewardNotExist, "no reward " + id);
			}
			((JArray)state["claimed"]).Add(id);
			given.Remove(id);
			Give(new JArray(reward));
			data["reward"] = reward.DeepClone();
		}

		// rewards of the messages a reply delivers, kept to be claimed
		public void Deliver(JToken messages)
		{
			foreach (JToken info in messages.SelectTokens("$..rewardInfo").Where(i => i is JObject && i["reward"] is JObject))
			{
				// CMessengerRewardInfo.GetIdForReceiveReward
				string id = ((int?)info["seltariaId"] ?? 0) < 1 ? (string)info["id"] : (string)info["seltariaId"];
				state["messengerRewards"][id] = info["reward"].DeepClone();
			}
		}

		// the attendance event's slot of the table for the days attended (rolling over), once a day
		private void EventRewardGet(JObject request, JToken data)
		{
			if ((string)request["type"] != "attend")
			{
				Template(data);
				return;
			}
			string eventId = (string)request["eventId"];
			JArray table = server.Definition("eventDefinition")["attendReward"]?[eventId]?["table"] as JArray;
			JObject attended = state["events"][eventId] as JObject;
			if (table == null || (attended != null && Day(Time(attended["lastRecvDtm"])) == Day(DateTime.UtcNow)))
			{
				throw new Refusal(Refusal.RewardNotExist, "attendance received today");
			}
			int cnt = attended == null ? 0 : int.Parse((string)attended["cnt"]);
			JToken slot = table[cnt % table.Count];
			var reward = new JObject { ["type"] = slot["type"], ["param"] = slot["param"] };
			Give(new JArray(reward));
			attended = new JObject { ["id"] = attended?["id"] ?? server.NewId(), ["type"] = "attend", ["eventId"] = eventId, ["cnt"] = (cnt + 1).ToString(), ["lastRecvDtm"] = Now() };
			state["events"][eventId] = attended;
			data["rewards"] = new JArray(reward);
			data["eventInfos"] = new JArray(attended.DeepClone());
			data["rewardIdx"] = cnt % table.Count;
		}

		// a quiz answer uses one of the day's tickets and adds the quiz's successGetPt or failGetPt to the event's points
		private void QuizEventSelect(JObject request, JToken data)
		{
			string eventId = (string)request["eventId"];
			JToken quiz = EventRow(eventId, out string type);
			JObject kept = EventInfo(eventId, type);
			UseTicket(kept, quiz);
			Points(kept, (int)quiz[(bool)request["success"] ? "successGetPt" : "failGetPt"]);
			data["eventInfos"] = new JArray(kept.DeepClone());
		}

		// the progress the template reports, kept with the rewards received so far
		private void MissionUpdate(JToken data)
		{
			var kept = (JObject)state["missions"];
			foreach (JProperty mission in ((JObject)data["missionInfo"]["map"]).Properties())
			{
				var progress = (JObject)(kept[mission.Name] ?? (kept[mission.Name] = new JObject { ["rewardCnt"] = 0 }));
				progress["val"] = Math.Max((int?)progress["val"] ?? 0, (int)mission.Value["val"]);
			}
			data["missionInfo"] = new JObject { ["map"] = kept.DeepClone() };
		}

		// the rewards of the missions' phases their progress reached and not yet received; refused when there are none
		private void MissionRewards(IEnumerable<string> keys, JToken data)
		{
			var missions = (JObject)server.Definition("missionDefinition")["missions"];
			var rewards = new JArray();
			foreach (string key in keys)
			{
				JObject progress = state["missions"][key] as JObject;
				var phases = (JArray)missions[key]?["phases"];
				while (progress != null && phases != null && (int)progress["rewardCnt"] < phases.Count && (int)progress["val"] >= (int)phases[(int)progress["rewardCnt"]]["mParam"])
				{
					foreach (JToken reward in phases[(int)progress["rewardCnt"]]["rewards"])
					{
						rewards.Add(reward.DeepClone());
					}
					progress["rewardCnt"] = (int)progress["rewardCnt"] + 1;
				}
			}
			if (rewards.Count == 0)
			{
				throw new Refusal(Refusal.RewardNotExist, "no mission reward");
			}
			Give(rewards);
			data["rewards"] = rewards;
			data["missionInfo"] = new JObject { ["map"] = state["missions"].DeepClone() };
		}

		// new slots, kept: a costume of each gacha bundle of the stockDefinition's row for the chapters the character cleared,
		// drawn by the bundle's probs; a forced refresh uses one of the VIP level's free refreshes of the day, else takes the
		// gachaRefreshCosts gems of the day's paid refreshes so far
		private void LuckyBoxSlotUpdate(JObject request, JToken data)
		{
			Template(data);
			if ((bool)request["force"])
			{
				if ((int)VipReward()["luckyBoxFreeRefresh"] > Counted(account["luckyBoxFreeRefreshUseInfo"]))
				{
					account["luckyBoxFreeRefreshUseInfo"] = Daily(account["luckyBoxFreeRefreshUseInfo"]);
				}
				else
				{
					var costs = (JArray)server.Definition("stockDefinition_c")["gachaRefreshCosts"];
					JObject delta = Delta();
					Move(delta, "gem", -(int)costs[Math.Min(Counted(account["repurchaseInfos"]["luckyBoxRefresh"]), costs.Count - 1)]);
					account["repurchaseInfos"]["luckyBoxRefresh"] = Daily(account["repurchaseInfos"]["luckyBoxRefresh"]);
					data["assetDeltaInfo"] = delta;
				}
			}
			data["luckyBoxFreeRefreshUseInfo"] = account["luckyBoxFreeRefreshUseInfo"]?.DeepClone();
			data["repurchaseInfos"] = account["repurchaseInfos"].DeepClone();
			JObject stocks = server.Definition("stockDefinition_" + state["gender"]);
			var rows = (JArray)stocks["gachaSlots"];
			var row = (JArray)rows[Math.Min(ClearedChapters(), rows.Count - 1)];
			data["luckyBoxSlots"]["slots"] = new JArray(row.Select(bundle => Costume((string)Draw((JArray)stocks["gachaBundles"][(string)bundle])["costumeId"])));
			state["luckyBoxes"][characterId] = data["luckyBoxSlots"].DeepClone();
		}

		// an entry drawn at random, each as likely as its prob
		private JToken Draw(JArray entries)
		{
			int roll = random.Next(entries.Sum(e => (int)e["prob"]));
			return entries.First(e => (roll -= (int)e["prob"]) < 0);
		}

		// the single mode's chapters of which the character has cleared every stage
		private int ClearedChapters()
		{
			JToken scores = state["characters"].First(c => (string)c["id"] == characterId)["singleModeScoreMap"];
			var stages = ((JObject)server.Definition("singleModeDefinition_" + state["gender"])["stages"]).Properties();
			return stages.GroupBy(stage => int.Parse(stage.Name) / 10000).Count(chapter => chapter.All(stage => scores?[stage.Name] != null));
		}

		// a gacha ticket, or without one the luckyBox shop item's price in gems, draws at random one of the kept slots not yet got
		private void LuckyBoxShopItemPurchase(JToken data)
		{
			JToken box = state["luckyBoxes"][characterId];
			var got = (JArray)box?["getIdxs"] ?? new JArray();
			List<int> left = box == null ? new List<int>() : Enumerable.Range(0, box["slots"].Count()).Where(i => !got.Any(g => (int)g == i)).ToList();
			if (left.Count == 0)
			{
				throw new Refusal(Refusal.RewardNotExist, "no lucky box slot left");
			}
			JObject delta = Delta();
			if ((int?)account["gachaTicket"] > 0)
			{
				Move(delta, "gachaTicket", -1);
			}
			else
			{
				Move(delta, "gem", -Price(server.Definition("stockDefinition_c")["shopItems"]["luckyBox"]["price"]));
			}
			int drawn = left[random.Next(left.Count)];
			got.Add(drawn);
			box["getIdxs"] = got;
			var reward = (JObject)box["slots"][drawn].DeepClone();
			if (reward["item"] is JObject item)
			{
				item["id"] = server.NewId();
				item["characterId"] = characterId;
			}
			Give(new JArray(reward));
			data["newItems"] = new JArray(reward);
			data["getIdxs"] = got.DeepClone();
			data["assetDeltaInfo"] = delta;
		}

		private static string Now()
		{
			return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
		}

		// a new family of the player alone, for the familyDefinition's create cost; kept for FamilyInfoGet
		private void FamilyCreate(JToken data)
		{
			JObject delta = Delta();
			JToken cost = server.Definition("familyDefinition")["cost"]["create"];
			Move(delta, (string)cost["currency"], -Price(cost));
			var family = (JObject)data["newfamily"];
			family["_id"] = server.NewId();
			family["members"] = new JArray(new JObject { ["aId"] = state["accountId"], ["authType"] = "represent" });
			family["memberCnt"] = 1;
			account["fId"] = family["_id"];
			var families = (JObject)state["families"];
			families[(string)family["_id"]] = family.DeepClone();
			data["assetDeltaInfo"] = delta;
		}

		// a family the player made is answered as kept, each member with their kept rank (the others as the join push names them);
		// in another the player is a member
		private void FamilyInfoGet(JObject request, JToken data)
		{
			string me = (string)state["accountId"];
			var memberMap = (JObject)data["memberMap"];
			JToken family = state["families"][(string)request["familyId"]];
			if (family == null)
			{
				memberMap[me]["authType"] = "member";
				OtherFamily(data);
				return;
			}
			data["family"] = family.DeepClone();
			FamilyBox(data["family"]);
			JToken mine = memberMap[me];
			memberMap.RemoveAll();
			foreach (JToken member in family["members"])
			{
				string id = (string)member["aId"];
				JToken detail = id == me ? mine : server.TcpTemplate("SFamilyJoinMember", new JObject { ["joinMemberId"] = id })["detailInfo"];
				detail["authType"] = member["authType"];
				memberMap[id] = detail;
			}
		}

		// what the representative does to a member of the family the player made, kept there and pushed on the real-time link:
		// an accepted join adds the member, a rank change moves them one rank (a new represent makes the former one an elder),
		// a kick removes them; another family, or no such member, is left as it was
		private void FamilyMemberChange(string packetName, JObject request)
		{
			JToken family = state["families"][(string)request["familyId"]];
			var members = (JArray)family?["members"];
			string memberId = (string)(request["memberId"] ?? request["joinMemberId"]);
			JToken member = members?.FirstOrDefault(m => (string)m["aId"] == memberId);
			if (family == null || (member == null) != (packetName == "FamilyJoinAccept"))
			{
				return;
			}
			var values = (JObject)request.DeepClone();
			string push;
			switch (packetName)
			{
				case "FamilyJoinAccept":
					if ((bool?)request["accept"] != true)
					{
						return;
					}
					members.Add(new JObject { ["aId"] = memberId, ["authType"] = FamilyAuths[0] });
					push = "SFamilyJoinMember";
					break;
				case "FamilyMemberAuthChange":
					int auth = Array.IndexOf(FamilyAuths, (string)member["authType"]) + ((bool)request["up"] ? 1 : -1);
					auth = Math.Max(0, Math.Min(FamilyAuths.Length - 1, auth));
					if (auth == FamilyAuths.Length - 1)
					{
						members.Where(m => (string)m["authType"] == FamilyAuths[auth]).ToList().ForEach(m => m["authType"] = FamilyAuths[auth - 1]);
					}
					member["authType"] = values["auth"] = FamilyAuths[auth];
					push = "SFamilyChangeAuthMember";
					break;
				default:
					member.Remove();
					push = "SFamilyLeaveMember";
					break;
			}
			family["memberCnt"] = members.Count;
			server.TcpPush(push, (JObject)server.TcpTemplate(push, values));
		}

		// a kept table of the state by that name, made on first use
		private JObject Kept(string name)
		{
			return (JObject)(state[name] ?? (state[name] = new JObject()));
		}

		// a costume of the box's stocks that none of the account's characters owns yet, drawn by the stocks' weight w;
		// refused when every one is owned
		private JObject BoxCostume(IEnumerable<JProperty> stocks)
		{
			var owned = new HashSet<string>(((JObject)state["items"]).Properties().SelectMany(p => p.Value).Where(i => (int)i["cnt"] > 0).Select(i => (string)i["itemId"]));
			var left = new JArray(stocks.Where(s => !owned.Contains(s.Name)).Select(s => new JObject { ["costumeId"] = s.Name, ["prob"] = Math.Max(1, (int?)s.Value["w"] ?? 1) }));
			if (left.Count == 0)
			{
				throw new Refusal(Refusal.RewardNotExist, "every costume of the box owned");
			}
			return Costume((string)Draw(left)["costumeId"]);
		}

		// a costume of the special set's stocks (sStockList) of the gender asked, for a voucher or, without one, the sBoxOne
		// shop item's price
		private void SpecialBoxPurchase(JObject request, JToken data)
		{
			JObject stocks = server.Definition("stockDefinition_c");
			JObject reward = BoxCostume(((JObject)stocks["sStockList"]).Properties()
				.Where(s => (string)s.Value["setId"] == (string)request["setStockId"] && (string)s.Value["gender"] == (string)request["gender"]));
			JObject delta = Delta();
			if ((int?)account["sBoxVoucher"] > 0)
			{
				Move(delta, "sBoxVoucher", -1);
			}
			else
			{
				JToken price = stocks["shopItems"][(string)request["purchaseKey"] ?? "sBoxOne"]["price"];
				Move(delta, (string)price["currency"], -Price(price));
			}
			data["rewards"] = new JArray(reward);
			data["assetDeltaInfo"] = delta;
		}

		// the event's row of its type's table in the eventDefinition (quizRewards, drop, couple); refused for another event
		private JToken EventRow(string eventId, out string type)
		{
			JObject events = server.Definition("eventDefinition");
			type = (string)events["events"][eventId ?? ""]?["type"];
			JToken row = type == null ? null : events[type == "quiz" ? "quizRewards" : type]?[eventId];
			if (row == null)
			{
				throw new Refusal(Refusal.RewardNotExist, "no event " + eventId);
			}
			return row;
		}

		// the kept SEventInfo of an event, a new one when the player has none yet
		private JObject EventInfo(string eventId, string type)
		{
			if (!(state["events"][eventId] is JObject kept))
			{
				state["events"][eventId] = kept = new JObject { ["id"] = server.NewId(), ["type"] = type, ["eventId"] = eventId, ["cnt"] = "0" };
			}
			return kept;
		}

		// one of the day's dayGetTicket tickets of the event used; refused when none is left
		private void UseTicket(JObject kept, JToken row)
		{
			if (Counted(kept["ticketUseInfo"]) >= (int)row["dayGetTicket"])
			{
				throw new Refusal(Refusal.NotEnough, "no ticket left today");
			}
			kept["ticketUseInfo"] = Daily(kept["ticketUseInfo"]);
		}

		// the event's points (its cnt) moved by by; refused when they would go below 0
		private void Points(JObject kept, int by)
		{
			int left = int.Parse((string)kept["cnt"] ?? "0") + by;
			if (left < 0)
			{
				throw new Refusal(Refusal.NotEnough, "not enough event points");
			}
			kept["cnt"] = left.ToString();
		}

		// an event token of the kept tokenMap moved by by; refused when it would go below 0
		private void Token(JObject kept, string tokenId, int by)
		{
			var tokens = (JObject)(kept["tokenMap"] as JObject ?? (kept["tokenMap"] = new JObject()));
			int left = ((int?)tokens[tokenId] ?? 0) + by;
			if (left < 0)
			{
				throw new Refusal(Refusal.NotEnough, "not enough " + tokenId);
			}
			tokens[tokenId] = left;
		}

		// a box of the event's rewardSetList: its price taken (the quiz's points, the drop event's token), a costume of its set
		// (qStockList) drawn
		private void EventBoxPurchase(JObject request, JToken data)
		{
			string eventId = (string)request["eventId"];
			JToken row = EventRow(eventId, out string type);
			JToken set = ((row["rewardSetList"] as JArray) ?? new JArray()).ElementAtOrDefault((int)request["setIdx"]);
			if (set == null)
			{
				throw new Refusal(Refusal.RewardNotExist, "no box " + request["setIdx"]);
			}
			JObject kept = EventInfo(eventId, type);
			var stocks = ((JObject)server.Definition("eventDefinition")["qStockList"]).Properties().Where(s => (string)s.Value["setId"] == (string)set["setId"]);
			JObject reward = BoxCostume(stocks);
			if (type == "quiz")
			{
				Points(kept, -(int)set["cost"]);
			}
			else
			{
				Token(kept, (string)set["currency"], -(int)set["price"]);
			}
			data["rewards"] = new JArray(reward);
			data["eventInfos"] = new JArray(kept.DeepClone());
		}

		// the event's tickets of the day back to dayGetTicket, for its resetTicketPrice; refused while none is used
		private void EventTicketPurchase(JObject request, JToken data)
		{
			string eventId = (string)request["eventId"];
			JToken row = EventRow(eventId, out string type);
			JObject kept = EventInfo(eventId, type);
			if (Counted(kept["ticketUseInfo"]) == 0)
			{
				throw new Refusal(Refusal.RewardNotExist, "no ticket used today");
			}
			JObject delta = Delta();
			Move(delta, (string)row["resetTicketPrice"]["currency"], -Price(row["resetTicketPrice"]));
			kept["ticketUseInfo"] = new JObject { ["value"] = 0, ["lastDtm"] = Now(), ["dailyInitHour"] = null };
			data["assetDeltaInfo"] = delta;
			data["eventInfos"] = new JArray(kept.DeepClone());
		}

		// a token the drop event combines (its dropInfo "comb_<material>_<cost>"): cnt of it made from cost of the material,
		// for one of the day's combines
		private void EventTokenCombine(JObject request, JToken data)
		{
			string eventId = (string)request["eventId"], tokenId = (string)request["tokenId"];
			JToken row = EventRow(eventId, out string type);
			JToken drop = ((row["drops"] as JArray) ?? new JArray()).FirstOrDefault(d => (string)d["id"] == tokenId);
			string comb = (string)drop?["dropInfo"].FirstOrDefault(i => ((string)i).StartsWith("comb_"));
			if (comb == null)
			{
				throw new Refusal(Refusal.RewardNotExist, "no combine of " + tokenId);
			}
			JObject kept = EventInfo(eventId, type);
			UseTicket(kept, row);
			string[] parts = comb.Split('_');
			Token(kept, parts[1], -int.Parse(parts[2]));
			int cnt = (int)drop["cnt"][0];
			Token(kept, tokenId, cnt);
			data["rewards"] = new JArray(new JObject { ["type"] = "eventToken", ["param"] = new JArray(tokenId, cnt) });
			data["eventInfos"] = new JArray(kept.DeepClone());
		}

		// a show with one of the couple event's npcs, each once a day, for one of the day's tickets; the show then awaits its clear
		private void CoupleEventEnter(JObject request, JToken data)
		{
			string eventId = (string)request["eventId"], npcId = (string)request["npcId"];
			JToken row = EventRow(eventId, out string type);
			JObject kept = EventInfo(eventId, type);
			JToken used = kept["usedList"];
			var today = used != null && used.Type != JTokenType.Null && Day(Time(used["lastDtm"])) == Day(DateTime.UtcNow) ? (JArray)used["list"] : new JArray();
			if (!row["npcs"].Any(n => (string)n["id"] == npcId) || today.Any(n => (string)n == npcId))
			{
				throw new Refusal(Refusal.RewardNotExist, "no show with " + npcId + " today");
			}
			UseTicket(kept, row);
			today.Add(npcId);
			kept["usedList"] = new JObject { ["list"] = today, ["lastDtm"] = Now() };
			kept["playNpcId"] = npcId;
			data["eventInfos"] = new JArray(kept.DeepClone());
		}

		// the entered show's points: getTokenCnt, at most what the best score earns (CoupleFashionShowScoreContext.GetTokenCnt)
		private void CoupleEventClear(JObject request, JToken data)
		{
			string eventId = (string)request["eventId"];
			JToken row = EventRow(eventId, out string type);
			JObject kept = EventInfo(eventId, type);
			int got = (int)request["getTokenCnt"];
			int most = (int)row["baseGetToken"] + (int)row["getTokenPerUnit"] * (int)server.Definition("auditionDefinition")["maxGrade"] + 1;
			if (kept["playNpcId"] == null || got < 0 || got > most)
			{
				throw new Refusal(Refusal.RewardNotExist, "no couple show entered");
			}
			kept.Remove("playNpcId");
			Points(kept, got);
			data["rewards"] = new JArray(new JObject { ["type"] = "eventToken", ["param"] = new JArray(eventId, got) });
			data["eventInfos"] = new JArray(kept.DeepClone());
		}

		// costumes of the event's shop (its rewards), each for its cost in the event's points
		private void EventItemPurchase(JObject request, JToken data)
		{
			string eventId = (string)request["eventId"];
			JToken row = EventRow(eventId, out string type);
			JObject kept = EventInfo(eventId, type);
			var rewards = new JArray();
			foreach (string stockId in (request["stockIds"] as JArray) ?? new JArray())
			{
				JToken stock = ((row["rewards"] as JArray) ?? new JArray()).FirstOrDefault(r => (string)r["costumeId"] == stockId);
				if (stock == null)
				{
					throw new Refusal(Refusal.RewardNotExist, "no event stock " + stockId);
				}
				Points(kept, -(int)stock["cost"]);
				rewards.Add(Costume(stockId));
			}
			data["rewards"] = rewards;
			data["eventInfos"] = new JArray(kept.DeepClone());
		}

		// gems spent while a gem-fever event runs, counted in the account's accmGemUsageInfo until the event's end
		private void CountGemUsage(int gems)
		{
			var events = (JObject)server.Definition("eventDefinition")["events"];
			JProperty fever = events.Properties().FirstOrDefault(e => (string)e.Value["type"] == "gemFevertime" && Time(e.Value["endDate"]) > DateTime.UtcNow);
			if (fever == null)
			{
				return;
			}
			JToken info = account["accmGemUsageInfo"];
			if (info == null || info.Type == JTokenType.Null || (string)info["eventId"] != fever.Name)
			{
				info = new JObject { ["eventId"] = fever.Name, ["amt"] = 0, ["rewardCnt"] = 0, ["expireAt"] = fever.Value["endDate"] };
			}
			info["amt"] = (int)info["amt"] + gems;
			account["accmGemUsageInfo"] = info;
		}

		// the next of the gem-fever event's gemConsumeRewards, once the gems spent during the event reach its gemCnt
		private void BrandNewSetEventRewardGet(JObject request, JToken data)
		{
			string eventId = (string)request["eventId"];
			var steps = server.Definition("eventDefinition")["gemFevertime"][eventId ?? ""]?["gemConsumeRewards"] as JArray;
			JToken info = account["accmGemUsageInfo"];
			bool counted = info != null && info.Type != JTokenType.Null && (string)info["eventId"] == eventId;
			int got = counted ? (int)info["rewardCnt"] : 0;
			if (steps == null || got >= steps.Count || !counted || (int)info["amt"] < (int)steps[got]["gemCnt"])
			{
				throw new Refusal(Refusal.NotEnough, "NotEnoughAccmGemUsage");
			}
			info["rewardCnt"] = got + 1;
			var rewards = new JArray(steps[got]["reward"].DeepClone());
			Give(rewards);
			data["rewards"] = rewards;
			data["accmGemUsageInfo"] = info.DeepClone();
		}

		// the enquete's day of that time: {votes: {npc index: votes}, mine: the player's pick}; a day starts at the
		// enqueteDefinition's startClock (KST)
		private JObject EnqueteDay(JToken when)
		{
			DateTime utc = when == null || when.Type == JTokenType.Null ? DateTime.UtcNow : Time(when);
			string key = Kst(utc).AddHours(-(int)server.Definition("enqueteDefinition")["startClock"]).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
			return (JObject)(Kept("enqueteDays")[key] ?? (Kept("enqueteDays")[key] = new JObject { ["votes"] = new JObject(), ["mine"] = null }));
		}

		// the player's pick (selectedEnqueteIdx, kept with its time) counted in the day's votes; one a day
		private void EnqueteSelect(JObject request)
		{
			JObject day = EnqueteDay(null);
			if (day["mine"].Type != JTokenType.Null)
			{
				throw new Refusal(Refusal.NotEnough, "voted today");
			}
			string idx = (string)request["idx"];
			day["mine"] = (int)request["idx"];
			day["votes"][idx] = ((int?)day["votes"][idx] ?? 0) + 1;
			account["selectedEnqueteDT"] = Now();
			account["selectedEnqueteIdx"] = (int)request["idx"];
		}

		// the enqueteDefinition's reward of the type chosen for the rank of the player's pick among its day's votes, once a pick
		private void EnqueteRewardGet(JObject request, JToken data)
		{
			string mine = (string)account["selectedEnqueteIdx"];
			var votes = (JObject)EnqueteDay(account["selectedEnqueteDT"])["votes"];
			JToken reward = null;
			if (votes[mine ?? ""] != null)
			{
				int rank = 1 + votes.Properties().Count(p => (int)p.Value > (int)votes[mine]);
				JToken rewards = server.Definition("enqueteDefinition")["reward"].FirstOrDefault(r => (int)r["rank"] == rank)?["rewards"];
				reward = rewards?.FirstOrDefault(r => (string)r["type"] == (string)request["type"]);
			}
			if (reward == null)
			{
				throw new Refusal(Refusal.RewardNotExist, "no enquete reward");
			}
			account["selectedEnqueteDT"] = "0001-01-01T00:00:00Z";
			account["selectedEnqueteIdx"] = -1;
			Give(new JArray(reward));
			data["reward"] = reward.DeepClone();
		}

		// another player's family (data/players.json) of a FamilyInfoGet as kept there, the player among its members once joined;
		// its box as its members filled it
		private void OtherFamily(JToken data)
		{
			var family = (JObject)data["family"];
			JToken other = Players.Families(PlayersFile).FirstOrDefault(f => (string)f["_id"] == (string)family["_id"]);
			if (other == null)
			{
				return;
			}
			bool joined = (string)account["fId"] == (string)other["_id"];
			foreach (string field in new[] { "name", "p", "regionIdx", "selectedSymbolName" })
			{
				family[field] = other[field];
			}
			family["memberCnt"] = (int)other["memberCnt"] + (joined ? 1 : 0);
			if (!joined)
			{
				family["members"] = new JArray();
				((JObject)data["memberMap"]).RemoveAll();
			}
			FamilyBox(family);
		}

		private string PlayersFile
		{
			get { return System.IO.Path.Combine(server.dataDir, "players.json"); }
		}

		// a public family of data/players.json with room joined (kept as the account's fId); a private one only asked to join
		private void FamilyJoin(JObject request, JToken data)
		{
			string familyId = (string)request["familyId"];
			JToken family = Players.Families(PlayersFile).FirstOrDefault(f => (string)f["_id"] == familyId);
			if (family == null || account["fId"]?.Type == JTokenType.String)
			{
				throw new Refusal(Refusal.RewardNotExist, "no family to join " + familyId);
			}
			if ((int)family["memberCnt"] >= (int)server.Definition("familyDefinition")["maxMemberCnt"])
			{
				throw new Refusal(Refusal.NotEnough, "family full " + familyId);
			}
			data["join"] = (bool)family["p"];
			if ((bool)family["p"])
			{
				account["fId"] = familyId;
			}
		}

		// the family's box: the boxes its members added (the other players' as data/players.json keeps them, the player's kept
		// with their claims), full at the familyDefinition's maxBoxCnt; a full box past its boxRewardGetHour is empty again
		private JObject FamilyBox(string familyId)
		{
			JObject definition = server.Definition("familyDefinition");
			JObject kept = Kept("familyBoxes")[familyId] as JObject;
			if (kept == null || (kept["completeBoxDt"].Type != JTokenType.Null && Time(kept["completeBoxDt"]).AddHours((int)definition["boxRewardGetHour"]) < DateTime.UtcNow))
			{
				Kept("familyBoxes")[familyId] = kept = new JObject { ["boxAddMap"] = new JObject(), ["rewardGetIds"] = new JArray(), ["completeBoxDt"] = null };
			}
			JToken other = Players.Families(PlayersFile).FirstOrDefault(f => (string)f["_id"] == familyId);
			var adds = (JObject)(other?["boxAddMap"]?.DeepClone() ?? new JObject());
			foreach (JProperty add in ((JObject)kept["boxAddMap"]).Properties())
			{
				adds[add.Name] = add.Value;
			}
			return new JObject
			{
				["box"] = Math.Min((int)definition["maxBoxCnt"], adds.Properties().Sum(p => (int)p.Value)),
				["boxAddMap"] = adds,
				["rewardGetIds"] = kept["rewardGetIds"].DeepClone(),
				["completeBoxDt"] = kept["completeBoxDt"].Type == JTokenType.Null ? Now() : kept["completeBoxDt"],
			};
		}

		private void FamilyBox(JToken family)
		{
			foreach (JProperty field in FamilyBox((string)family["_id"]).Properties())
			{
				family[field.Name] = field.Value;
			}
		}

		// an energy use of a player in a family adds one of the player's boxes to the family box, until it is full
		private void FamilyBoxAdd()
		{
			string familyId = (string)account["fId"];
			if (familyId == null || (int)FamilyBox(familyId)["box"] >= (int)server.Definition("familyDefinition")["maxBoxCnt"])
			{
				return;
			}
			JToken kept = Kept("familyBoxes")[familyId];
			string me = (string)state["accountId"];
			kept["boxAddMap"][me] = ((int?)kept["boxAddMap"][me] ?? 0) + 1;
			if ((int)FamilyBox(familyId)["box"] >= (int)server.Definition("familyDefinition")["maxBoxCnt"])
			{
				kept["completeBoxDt"] = Now();
			}
		}

		// the full family box's reward of the familyDefinition's fBoxReward for the player's rank among its contributors, once;
		// refused while the box is not full or the player added none
		private void FamilyBoxRewardGet(JToken data)
		{
			string familyId = (string)account["fId"], me = (string)state["accountId"];
			JObject box = familyId == null ? null : FamilyBox(familyId);
			var rewards = ((JArray)server.Definition("familyDefinition")["fBoxReward"]).OrderBy(r => (int)r["rank"]).ToList();
			if (box == null || (int)box["box"] < (int)server.Definition("familyDefinition")["maxBoxCnt"] || box["boxAddMap"][me] == null
				|| box["rewardGetIds"].Any(id => (string)id == me) || rewards.Count == 0)
			{
				throw new Refusal(Refusal.RewardNotExist, "no family box reward");
			}
			int rank = 1 + ((JObject)box["boxAddMap"]).Properties().Count(p => (int)p.Value > (int)box["boxAddMap"][me]);
			JToken reward = (rewards.FirstOrDefault(r => (int)r["rank"] >= rank) ?? rewards.Last())["reward"];
			((JArray)Kept("familyBoxes")[familyId]["rewardGetIds"]).Add(me);
			Give(new JArray(reward));
			data["reward"] = reward.DeepClone();
		}

		// the player's boast of its type, once a day, kept for the family's chat; the familyDefinition's boastReward of the type
		private void FamilySendBoast(JObject request, JToken data)
		{
			string familyId = (string)request["familyId"], type = (string)request["boastType"];
			var boasts = (JObject)(Kept("familyBoasts")[familyId ?? ""] ?? new JObject());
			JToken reward = server.Definition("familyDefinition")["boastReward"][type ?? ""];
			if (familyId == null || familyId != (string)account["fId"] || reward == null || (boasts[type] != null && Day(Time(boasts[type]["dtm"])) == Day(DateTime.UtcNow)))
			{
				throw new Refusal(Refusal.RewardNotExist, "no boast to send");
			}
			boasts[type] = new JObject { ["msg"] = request["msg"], ["dtm"] = Now(), ["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
			Kept("familyBoasts")[familyId] = boasts;
			Give(new JArray(reward));
			data["reward"] = reward.DeepClone();
		}

		// the player's kept boasts join the family chat's new messages, once a run (as the other players' do)
		private void FamilyBoasts(JObject request, JToken data)
		{
			string familyId = (string)request["familyId"];
			foreach (JProperty boast in (Kept("familyBoasts")[familyId ?? ""] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
			{
				if (deliveredBoasts.Add(familyId + "|" + boast.Name + "|" + boast.Value["dtm"]))
				{
					((JArray)data["newMsgList"]).Add(new JObject { ["type"] = "Boast", ["msg"] = boast.Value["msg"], ["sender"] = state["accountId"], ["time"] = boast.Value["time"] }.ToString(Newtonsoft.Json.Formatting.None));
				}
			}
		}

		// the familyDefinition's celebrateReward of the boast's type, once for each member's boast of a day (not the player's own)
		private void FamilySendCelebrate(JObject request, JToken data)
		{
			string to = (string)request["to"], type = (string)request["boastType"];
			string key = request["familyId"] + "|" + to + "|" + type + "|" + Day(DateTime.UtcNow).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
			JToken reward = server.Definition("familyDefinition")["celebrateReward"][type ?? ""];
			if (reward == null || to == (string)state["accountId"] || Kept("celebrated")[key] != null)
			{
				throw new Refusal(Refusal.RewardNotExist, "boast celebrated already");
			}
			Kept("celebrated")[key] = Now();
			Give(new JArray(reward));
			data["reward"] = reward.DeepClone();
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
			data["missionInfo"] = new JObject { ["map"] = state["missions"].DeepClone() };
			data["kakaoSendQuota"] = state["kakaoSendQuota"].DeepClone();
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
			if (asset == "gem" && by < 0)
			{
				CountGemUsage(-by);
			}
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
			FamilyBoxAdd();
			return (JObject)energy.DeepClone();
		}

		// a contest's entry (CGameRoomJoin on the real-time link): its energy taken; the first entry of an hour starts the
		// account's contest of that hour (contestInfo, then sent to the client)
		internal JObject ContestJoin()
		{
			var joined = new JObject { ["energy"] = UseEnergy("energyCostContest") };
			DateTime now = DateTime.UtcNow;
			if (Time(account["contestInfo"]["appliedDtm"]) < now.Date.AddHours(now.Hour))
			{
				account["contestInfo"] = new JObject
				{
					["appliedDtm"] = now.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture),
					["maxRank"] = -1,
					["isReceived"] = new JArray(false, false, false),
					["getBonusReward"] = false,
				};
				joined["contestInfo"] = account["contestInfo"].DeepClone();
			}
			joined["maxRank"] = account["contestInfo"]["maxRank"];
			return joined;
		}

		// a contest's end (SContestEndStage): the rank kept as the contest's best, and the definition's reward of that rank given,
		// as the client applies it (none past the ranks rewarded)
		internal JToken ContestEnd(string ingameRew, int rank)
		{
			JToken info = account["contestInfo"];
			info["maxRank"] = (int)info["maxRank"] > 0 ? Math.Min((int)info["maxRank"], rank) : rank;
			var ranks = (JArray)server.ContestDefinition()["rewards"][ingameRew];
			if (rank <= ranks.Count)
			{
				Give((JArray)ranks[rank - 1]);
			}
			return null;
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
