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
		// the player's boasts and messages the family chat delivered this run
		private readonly HashSet<string> deliveredChat = new HashSet<string>();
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

		// the selected character
		private JToken character
		{
			get { return state["characters"].First(c => (string)c["id"] == characterId); }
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
					data["rank"] = AuditionRank(Board((string)request["adId"]), characterId);
					data["totalUserCnt"] = Board((string)request["adId"]).Count;
					break;
				case "AuditionPlayCntReset":
					AuditionPlayCntReset(request, data);
					break;
				case "AuditionRecordListGet":
					data["auditionRecords"] = AuditionRecords();
					break;
				case "AuditionRecordRewardGet":
					AuditionRecordRewardGet(request, data);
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
				case "KakaoShareRewardGet":
					KakaoShareRewardGet(request, data);
					break;
				case "KakaoInviteReport":
					data["kakaoSendQuota"] = KakaoSend("invite", (string)request["kakaoId"]);
					break;
				case "KakaoInviteRewardGet":
					KakaoInviteRewardGet(request, data);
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
				case "ContestMaxRankRewardGet":
					ContestMaxRankRewardGet(data);
					break;
				case "BonusBoxContestRewardGet":
					BonusBoxContestRewardGet(data);
					break;
				case "BonusBoxPictorialRewardGet":
					BonusBoxPictorialRewardGet(data);
					break;
				case "PictorialAppraisalCandidateListGet":
					PictorialAppraisalCandidateListGet(request, data);
					break;
				case "PictorialAppraisedHistoryGet":
					// the other players' appraisals of the player's photos (the template's kept $appraised), with their assessors' names
					data["nameMap"] = new JObject(Others().Select(p => new JProperty((string)p["id"], p["name"])));
					break;
				case "PictorialAppraisedRewardGet":
					PictorialAppraisedRewardGet(request, data);
					break;
				case "RankingGet":
					RankingGet(request, data);
					break;
				case "UserFrameChange":
					UserFrameChange(request);
					break;
				case "AccountInfoGet":
					// the representative photo of the account asked: the player's kept one, another player's first; the player's icon
					string asked = (string)request["accountId"];
					if (asked == (string)state["accountId"])
					{
						data["pictorialInfo"] = Representative();
						data["avatarIconUrl"] = AvatarIconUrl();
					}
					else
					{
						data["pictorialInfo"] = OtherPhotos().FirstOrDefault(p => (string)p["accountId"] == asked);
					}
					break;
				case "AvatarIconSend":
					// the icon the game captured of the player's avatar, kept for the log-in's and the account info's avatarIconUrl
					state["avatarIcon"] = request["encodedJPG"];
					break;
				case "SingleModeStageClear":
					SingleModeStageClear(request, data);
					break;
				case "SingleModeStageAutoClear":
					SingleModeStageAutoClear(request, data);
					break;
				case "BestDresserListGet":
					BestDresserListGet(request, data);
					break;
				case "VipAchieveRewardGet":
					VipAchieveRewardGet(request, data);
					break;
				case "VipDailyRewardGet":
					VipDailyRewardGet(data);
					break;
				case "MembershipMonthlyStart":
					MembershipMonthlyStart(data);
					break;
				case "MembershipRewardGet":
					MembershipRewardGet(data);
					break;
				case "TutorialDone":
					TutorialDone(request, data);
					break;
				case "ResearchAnswerSend":
					ResearchAnswerSend(request);
					break;
				case "MissionRewardGet":
					MissionRewards(new[] { (string)request["missionKey"] }, data);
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
				case "FamilySendMsg":
					FamilySendMsg(request);
					break;
				case "FamilyGetMsg":
					FamilyChat(request, data);
					break;
				case "FamilyBoxRewardGet":
					FamilyBoxRewardGet(data);
					break;
				case "HotDealPurchase":
					HotDealPurchase(request, data);
					break;
				case "SingleStarRewardGet":
					SingleStarRewardGet(request, data);
					break;
				case "SingleModeStageOutroRewardGet":
					SingleModeStageOutroRewardGet(request, data);
					break;
				case "AccmGemUsageUpdate":
					// the gems spent during the gem-fever event, kept in the account as the log-in answers them
					if (account["accmGemUsageInfo"] is JObject usage)
					{
						data["info"] = usage.DeepClone();
					}
					break;
				default:
					Template(data);
					break;
			}
		}

		// a roll of the roulette the player is rewarded for sending, once a roulette sent, or of one a message holds (then
		// claimed): a slot of the rouletteDefinition's rewards drawn at random, what it gives kept
		private void RouletteRewardGet(JObject request, JToken data)
		{
			string messageId = (string)request["messengerRewardId"];
			JToken held = messageId == null || Claimed(messageId) ? null : state["messengerRewards"][messageId];
			string rId = messageId == null ? (string)request["rIdForSendReward"] : (string)held?["param"]?[0];
			var rewards = server.Definition("rouletteDefinition")["roulettes"][rId ?? ""]?["rewards"] as JArray;
			int rolls = messageId == null ? (int?)Kept("sendRolls")[rId ?? ""] ?? 0 : 1;
			if (rewards == null || rewards.Count == 0 || rolls < 1)
			{
				throw new Refusal(Refusal.RewardNotExist, "no roulette " + rId);
			}
			if (held != null)
			{
				((JObject)state["messengerRewards"]).Remove(messageId);
				((JArray)state["claimed"]).Add(messageId);
			}
			else
			{
				Kept("sendRolls")[rId] = rolls - 1;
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
				JToken played = adId != null ? state["auditionPlays"][AuditionDay(adId)]?[id] : null;
				if (played != null)
				{
					counts[id] = played;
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
			string day = AuditionDay(adId);
			var plays = (JObject)(state["auditionPlays"][day] ?? (state["auditionPlays"][day] = new JObject()));
			int played = (int?)plays[characterId] ?? 0;
			if (played >= (int)definition["playCnt"])
			{
				throw new Refusal(Refusal.NotEnough, "no audition play left");
			}
			plays[characterId] = played + 1;
			state["auditionEntered"][characterId] = adId;
			// the outfit worn is kept for the account's auditionInfo (adAWC), which the game refuses to wear again
			var worn = (JObject)AuditionInfo(adId)["adAWC"];
			var wornIds = (JArray)(worn[characterId] ?? (worn[characterId] = new JArray()));
			foreach (JToken costume in (request["costumeIdNotIncludeBeautyItems"] as JArray) ?? new JArray())
			{
				wornIds.Add(costume);
			}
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

		// the play entered is cleared: its score added to the character's entry; its rank among the entrants of the audition;
		// the definition's gradeReward once for each grade the score reached (score / unitScore + 1, up to maxGrade + 1, as
		// AuditionScoreContext counts them)
		private void AuditionClear(JObject request, JToken data)
		{
			string adId = (string)request["adId"];
			if ((string)state["auditionEntered"][characterId] != adId)
			{
				throw new Refusal(Refusal.RewardNotExist, "no audition play entered");
			}
			((JObject)state["auditionEntered"]).Remove(characterId);
			JObject board = Board(adId);
			int score = ((int?)board[characterId]?["score"] ?? 0) + (int)request["score"];
			board[characterId] = new JObject { ["score"] = score, ["costumes"] = request["costumeIds"] };
			data["rank"] = AuditionRank(board, characterId);
			data["totalCnt"] = board.Count;
			// kept for the account's auditionInfo as AuditionPlayPanel updates it: the score, the rank, the outfit of a play
			// scoring more than the score before
			JObject info = AuditionInfo(adId);
			if ((int)request["score"] > ((int?)info["adScore"][characterId] ?? 0))
			{
				info["adBC"][characterId] = request["costumeIds"];
			}
			info["adScore"][characterId] = score;
			info["adRank"] = data["rank"];
			JObject definition = server.Definition("auditionDefinition");
			int grade = Math.Min((int)definition["maxGrade"] + 1, (int)request["score"] / (int)definition["auditions"][adId]["unitScore"] + 1);
			JToken reward = definition["gradeReward"];
			var rewards = new JArray(new JObject { ["type"] = reward["type"], ["param"] = new JArray((int)reward["param"][0] * grade) });
			Give(rewards);
			data["rewards"] = rewards;
		}

		// the account's auditionInfo of the audition's schedule (its dayKey); one of another schedule starts again empty, as
		// CAuditionInfo.CheckMyAuditionInfoExpire drops it
		private JObject AuditionInfo(string adId)
		{
			int dayKey = AuditionDayKey(adId);
			var info = (JObject)account["auditionInfo"];
			if ((int)info["dayKey"] != dayKey)
			{
				info["dayKey"] = dayKey;
				info["adScore"] = new JObject();
				info["adRank"] = -1;
				info["adBC"] = new JObject();
				info["adAWC"] = new JObject();
			}
			return info;
		}

		// the dayKey of the audition's schedule (a day's: each day's audition has its own plays and board)
		private int AuditionDayKey(string adId)
		{
			JToken schedule = server.Definition("auditionDefinition")["schedules"].LastOrDefault(s => (string)s["w"] == adId || (string)s["m"] == adId);
			return (int?)schedule?["dayKey"] ?? 0;
		}

		private string AuditionDay(string adId)
		{
			return adId + "/" + AuditionDayKey(adId);
		}

		// 1 + the entrants scoring more than the character; -1 when it has not entered
		private static int AuditionRank(JObject board, string entrant)
		{
			if (board[entrant] == null)
			{
				return -1;
			}
			return 1 + board.Properties().Count(p => (int)p.Value["score"] > (int)board[entrant]["score"]);
		}

		private JObject Board(string adId)
		{
			string day = AuditionDay(adId);
			return (JObject)(state["auditions"][day] ?? (state["auditions"][day] = new JObject()));
		}

		// the account's records of the days gone: each of its characters' entries in the board of a day that is not its
		// audition's day now, with its score, its rank and the definition's recordRewards of the first rank it reached; kept
		// in the account's auditionInfo (as the log-in answers it) from the first listing on
		private JArray AuditionRecords()
		{
			var records = (JArray)account["auditionInfo"]["auditionRecords"];
			JToken recordRewards = server.Definition("auditionDefinition")["recordRewards"];
			foreach (JProperty board in ((JObject)state["auditions"]).Properties())
			{
				string[] day = board.Name.Split('/');
				if (AuditionDay(day[0]) == board.Name)
				{
					continue;
				}
				foreach (JToken character in state["characters"])
				{
					string id = board.Name + "/" + character["id"];
					if (board.Value[(string)character["id"]] == null || records.Any(r => (string)r["id"] == id))
					{
						continue;
					}
					int rank = AuditionRank((JObject)board.Value, (string)character["id"]);
					JToken reward = recordRewards.First(r => (int)r["rank"] >= rank);
					records.Add(new JObject
					{
						["id"] = id,
						["ownerId"] = character["id"],
						["dt"] = DateTime.ParseExact(day[1], "yyyyMMdd", CultureInfo.InvariantCulture).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
						["rank"] = rank,
						["score"] = board.Value[(string)character["id"]]["score"],
						["rewards"] = new JArray(Granted(reward)),
					});
				}
			}
			return records;
		}

		// the rewards of the records asked for that are not claimed yet, given once
		private void AuditionRecordRewardGet(JObject request, JToken data)
		{
			var rewards = new JArray();
			foreach (JToken record in AuditionRecords().Where(r => request["recordIds"].Any(id => (string)id == (string)r["id"])))
			{
				foreach (JToken reward in (JArray)record["rewards"])
				{
					rewards.Add(reward.DeepClone());
				}
				record["rewards"] = new JArray();
			}
			if (rewards.Count == 0)
			{
				throw new Refusal(Refusal.RewardNotExist, "no audition record reward");
			}
			Give(rewards);
			data["rewards"] = rewards;
		}

		// the character's plays back to none, for the auditionDefinition's reset cost in gems, once they are used up
		private void AuditionPlayCntReset(JObject request, JToken data)
		{
			JObject definition = server.Definition("auditionDefinition");
			JToken plays = state["auditionPlays"][AuditionDay((string)request["adId"])];
			if (plays == null || ((int?)plays[(string)request["characterId"]] ?? 0) < (int)definition["playCnt"])
			{
				throw new Refusal(Refusal.RewardNotExist, "audition plays left");
			}
			JObject delta = Delta();
			Move(delta, "gem", -(int)definition["cost"]["reset"]);
			plays[(string)request["characterId"]] = 0;
			data["assetDeltaInfo"] = delta;
		}

		// the photo kept in its slot, for the pictorialDefinition's tickets a shot; its shot reward given and its bonus box
		// offered; each other player with photos appraises it (PictorialAppraised*)
		private void PictorialSend(JObject request, JToken data)
		{
			JObject definition = server.Definition("pictorialDefinition");
			int tickets = (int)account["ptTicket"] - (int)definition["ptTicketCountForTakeShoot"];
			if (tickets < 0)
			{
				throw new Refusal(Refusal.NotEnough, "no pictorial ticket");
			}
			account["ptTicket"] = tickets;
			string index = (string)request["index"];
			state["pictorials"][index] = new JObject { ["gender"] = request["gender"], ["jpg"] = request["encodedJPG"] };
			data["ptTicket"] = tickets;
			data["ptUrl"] = PhotoUrl((string)state["accountId"], index);
			var rewards = (JArray)(definition["rewards"]["shot"] ?? new JArray());
			Give(rewards);
			data["rewards"] = rewards;
			state["pictorialBonusBox"] = true;
			AppraisedByOthers(new JObject { ["accountId"] = state["accountId"], ["gender"] = request["gender"], ["index"] = request["index"], ["url"] = data["ptUrl"] });
		}

		private string PhotoUrl(string accountId, string index)
		{
			return "http://127.0.0.1:" + server.httpPort + "/pictorial/" + Uri.EscapeDataString(accountId) + "/" + index + ".jpg";
		}

		// the photo of /pictorial/{accountId}/{index}.jpg: the player's kept one (index "icon": the avatar icon); one of another
		// player (the stand-in keeps none of theirs) is a blank image; null when the player has none in that slot
		public byte[] Photo(string accountId, string index)
		{
			if (accountId != (string)state["accountId"])
			{
				return Convert.FromBase64String(BlankPhoto);
			}
			if (index == "icon")
			{
				return state["avatarIcon"] == null ? null : Convert.FromBase64String((string)state["avatarIcon"]);
			}
			JToken photo = state["pictorials"][index];
			return photo == null ? null : Convert.FromBase64String((string)photo["jpg"]);
		}

		// the URL of the player's kept avatar icon, or null before the game sent one
		private string AvatarIconUrl()
		{
			return state["avatarIcon"] == null ? null : PhotoUrl((string)state["accountId"], "icon");
		}

		// a 1x1 PNG
		private const string BlankPhoto = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==";

		// the contest's rank boxes from the kept best rank down to the last box (contestDefinition's maxRankRewards, one a box),
		// each once
		private void ContestMaxRankRewardGet(JToken data)
		{
			JToken info = account["contestInfo"];
			var boxes = (JArray)server.ContestDefinition()["maxRankRewards"];
			var received = (JArray)info["isReceived"];
			int best = (int)info["maxRank"];
			var ranks = Enumerable.Range(1, boxes.Count).Where(r => best > 0 && r >= best && !(r <= received.Count && (bool)received[r - 1])).ToList();
			if (ranks.Count == 0)
			{
				throw new Refusal(Refusal.RewardNotExist, "no contest rank box");
			}
			info["isReceived"] = new JArray(Enumerable.Range(1, boxes.Count).Select(r => ranks.Contains(r) || (r <= received.Count && (bool)received[r - 1])));
			var rewards = new JArray(ranks.SelectMany(r => boxes[r - 1]).Select(reward => reward.DeepClone()));
			Give(rewards);
			data["rewards"] = rewards;
			data["contestInfo"] = info.DeepClone();
			data["rewardGetRank"] = new JArray(ranks);
		}

		// the contest's bonus box, once a contest whose best rank reached a rank box: its bonusBoxOpen gems for its bonusBoxRewards
		private void BonusBoxContestRewardGet(JToken data)
		{
			JToken info = account["contestInfo"];
			JObject definition = server.ContestDefinition();
			int best = (int)info["maxRank"];
			if ((bool)info["getBonusReward"] || best < 1 || best > definition["maxRankRewards"].Count())
			{
				throw new Refusal(Refusal.RewardNotExist, "no contest bonus box");
			}
			JObject delta = Delta();
			Move(delta, "gem", -(int)definition["bonusBoxOpen"]);
			var rewards = (JArray)definition["bonusBoxRewards"];
			Give(rewards);
			info["getBonusReward"] = true;
			data["rewards"] = rewards;
			data["assetDelta"] = delta;
			data["contestInfo"] = info.DeepClone();
		}

		// the bonus box a shot offers, once: the pictorialDefinition's bonusBoxOpen gems for its bonusBox rewards
		private void BonusBoxPictorialRewardGet(JToken data)
		{
			if ((bool?)state["pictorialBonusBox"] != true)
			{
				throw new Refusal(Refusal.RewardNotExist, "no pictorial bonus box");
			}
			JObject definition = server.Definition("pictorialDefinition");
			JObject delta = Delta();
			Move(delta, "gem", -(int)definition["bonusBoxOpen"]);
			var rewards = (JArray)(definition["rewards"]["bonusBox"] ?? new JArray());
			Give(rewards);
			state["pictorialBonusBox"] = false;
			data["rewards"] = rewards;
			data["assetDelta"] = delta;
		}

		// the other players (data/players.json)
		private JArray Others()
		{
			return Players.All(System.IO.Path.Combine(server.dataDir, "players.json"));
		}

		// the other players' photos, as PictorialUrlInfo
		private List<JObject> OtherPhotos()
		{
			return Others().SelectMany(p => (p["pictorials"] as JArray ?? new JArray()).Select(photo => new JObject
			{
				["accountId"] = p["id"],
				["accountName"] = p["name"],
				["gender"] = photo["gender"],
				["index"] = photo["index"],
				["url"] = PhotoUrl((string)p["id"], (string)photo["index"]),
			})).ToList();
		}

		// the player's representative photo, as PictorialUrlInfo; null without one
		private JObject Representative()
		{
			string index = (string)account["pictorialInfo"]?["representIdx"];
			JToken photo = index == null ? null : state["pictorials"][index];
			if (photo == null)
			{
				return null;
			}
			return new JObject
			{
				["accountId"] = state["accountId"],
				["accountName"] = state["accountName"],
				["gender"] = photo["gender"],
				["index"] = int.Parse(index),
				["url"] = PhotoUrl((string)state["accountId"], index),
				["frameId"] = account["frameId"],
			};
		}

		// the candidates of an appraisal: other players' photos (friendOnly: of the userIds), drawn at random, as many as a
		// knockout of two or more rounds takes (the largest power of two there are)
		private void PictorialAppraisalCandidateListGet(JObject request, JToken data)
		{
			var users = (request["userIds"] as JArray ?? new JArray()).Select(id => (string)id).ToList();
			var photos = OtherPhotos().Where(p => (bool?)request["friendOnly"] != true || users.Contains((string)p["accountId"])).OrderBy(p => random.Next()).ToList();
			int count = 1;
			while (count * 2 <= photos.Count)
			{
				count *= 2;
			}
			if (count < 4)
			{
				throw new Refusal(Refusal.NotEnough, "not enough photos to appraise");
			}
			data["pictorialUrlInfos"] = new JArray(photos.Take(count));
		}

		// each other player with photos appraises the player's new photo among three of the others' photos, in an order drawn
		// at random: kept for PictorialAppraisedHistoryGet and the log-in's CharacterSelect
		private void AppraisedByOthers(JObject photo)
		{
			List<JObject> photos = OtherPhotos();
			foreach (JToken assessor in Others().Where(p => photos.Any(ph => (string)ph["accountId"] == (string)p["id"])))
			{
				var ranked = photos.Where(p => (string)p["accountId"] != (string)assessor["id"]).OrderBy(p => random.Next()).Take(3).Append(photo).OrderBy(p => random.Next());
				((JArray)state["appraised"]).Add(new JObject
				{
					["id"] = server.NewId(),
					["assessor"] = assessor["id"],
					["participants"] = new JArray(ranked.Select(p => new JObject { ["accountId"] = p["accountId"], ["gender"] = p["gender"], ["index"] = p["index"], ["fileKey"] = p["url"], ["reportCnt"] = 0 })),
					["rewardGetIds"] = new JArray(),
				});
			}
		}

		// the rewards of the appraisals asked that are not claimed yet: the pictorialDefinition's "appraised<grade>" for the
		// grade the player's photo got (CPictorialAppraisal.GetGrade), each once
		private void PictorialAppraisedRewardGet(JObject request, JToken data)
		{
			string me = (string)state["accountId"];
			JToken definitions = server.Definition("pictorialDefinition")["rewards"];
			var asked = (request["ids"] as JArray ?? new JArray()).Select(id => (string)id).ToList();
			var claims = state["appraised"].Where(a => asked.Contains((string)a["id"]) && !a["rewardGetIds"].Any(id => (string)id == me)).ToList();
			if (claims.Count == 0)
			{
				throw new Refusal(Refusal.RewardNotExist, "no appraised reward");
			}
			var rewards = new JArray();
			foreach (JToken appraisal in claims)
			{
				int place = appraisal["participants"].ToList().FindIndex(p => (string)p["accountId"] == me);
				int grade = place >= 4 ? 5 : place >= 2 ? 3 : place + 1;
				foreach (JToken reward in definitions["appraised" + grade] ?? new JArray())
				{
					rewards.Add(reward.DeepClone());
				}
				((JArray)appraisal["rewardGetIds"]).Add(me);
			}
			Give(rewards);
			data["rewards"] = rewards;
		}

		// a page of a ranking (ITEMS_PER_PAGE rows, from page 1): the other players and the player (on the friends tab those of
		// friendAccountIds), by their score of the ranking type, best first; the player's rank and the one kept from an earlier day
		private void RankingGet(JObject request, JToken data)
		{
			const int PerPage = 8;
			string type = (string)request["rankingType"];
			var friends = (request["friendAccountIds"] as JArray)?.Select(id => (string)id).ToList();
			string me = (string)state["accountId"];
			var rows = Others().Select(p => Ranker(p, type)).Append(Ranker(Me(), type))
				.Where(row => friends == null || friends.Contains((string)row["basicInfo"]["accountId"]))
				.OrderByDescending(row => (double)row["basicInfo"]["score"]).ToList();
			for (int i = 0; i < rows.Count; i++)
			{
				rows[i]["basicInfo"]["rankDelta"] = new JObject { ["prevRank"] = i + 1, ["rank"] = i + 1 };
			}
			int mine = rows.FindIndex(row => (string)row["basicInfo"]["accountId"] == me);
			if (mine >= 0)
			{
				string key = type + (friends == null ? "" : "Friend");
				JToken kept = state["rankings"][key];
				bool today = kept != null && Today(kept["dtm"]);
				var delta = new JObject { ["prevRank"] = kept == null ? null : today ? kept["prevRank"] : kept["rank"], ["rank"] = mine + 1 };
				state["rankings"][key] = new JObject { ["dtm"] = Now(), ["rank"] = mine + 1, ["prevRank"] = delta["prevRank"] };
				rows[mine]["basicInfo"]["rankDelta"] = delta;
				rows[mine]["basicInfo"]["profileImageInfo"] = new JObject { ["ranking"] = mine + 1, ["frameId"] = account["frameId"] };
				data["myRankDelta"] = delta.DeepClone();
			}
			int page = Math.Max(1, (int)request["page"]);
			data["rankingData"] = new JArray(rows.Skip((page - 1) * PerPage).Take(PerPage));
			data["endRank"] = rows.Count;
		}

		// the player as data/players.json has another player: exp, scores by ranking type, costumes by gender (the first
		// character's of each), photos
		private JObject Me()
		{
			var costumes = new JObject();
			foreach (JToken character in state["characters"].Where(c => c["costumes"] is JArray && costumes[(string)c["gender"]] == null))
			{
				costumes[(string)character["gender"]] = character["costumes"];
			}
			var mine = new HashSet<string>(state["characters"].Select(c => (string)c["id"]));
			var scores = new JObject
			{
				["Costume"] = ((JObject)state["items"]).Properties().Where(p => mine.Contains(p.Name)).Sum(p => p.Value.Count(i => (int)i["cnt"] > 0)),
				["Audition"] = ((JObject)state["auditions"]).Properties().SelectMany(board => ((JObject)board.Value).Properties()).Where(p => mine.Contains(p.Name)).Select(p => (int)p.Value["score"]).DefaultIfEmpty(0).Max(),
				["Contest"] = state["contestPoints"],
				["Pictorial"] = state["appraised"].Sum(a => a["participants"].Count() - a["participants"].ToList().FindIndex(p => (string)p["accountId"] == (string)state["accountId"])),
			};
			JObject photo = Representative();
			return new JObject
			{
				["id"] = state["accountId"],
				["name"] = state["accountName"],
				["exp"] = account["exp"],
				["scores"] = scores,
				["costumes"] = costumes,
				["photoUrl"] = photo?["url"],
				["gender"] = state["gender"],
			};
		}

		// a player's row of a ranking (RankingDataPrototype): the score of the type (All: the sum of the others), the level its
		// exp reaches, its costumes by gender (costume ids, or the character's costume infos), its photo
		private JObject Ranker(JToken player, string type)
		{
			JObject costumes = server.Definition("costumeDefinition");
			var scores = (JObject)player["scores"];
			var worn = new JObject(((JObject)player["costumes"]).Properties().Select(g => new JProperty(g.Name, new JArray(g.Value.Select(c => c.Type == JTokenType.String
				? new JObject { ["type"] = costumes["costumes"][(string)c]["type"], ["p"] = new JArray(), ["st"] = null, ["di"] = c }
				: c.DeepClone())))));
			string photoUrl = (string)player["photoUrl"] ?? (player["pictorials"]?.FirstOrDefault() is JToken photo ? PhotoUrl((string)player["id"], (string)photo["index"]) : null);
			return new JObject
			{
				["basicInfo"] = new JObject
				{
					["lev"] = Players.Lev(server.Definition("expDefinition"), (int)player["exp"]),
					["name"] = player["name"],
					["accountId"] = player["id"],
					["score"] = (double)(type == "All" ? scores.Properties().Sum(p => (int)p.Value) : (int?)scores[type] ?? 0),
					["rankingType"] = type,
					["isSelect"] = false,
				},
				["costumes"] = worn,
				["pictorialUrl"] = photoUrl,
				["defaultGender"] = player["gender"] ?? worn.Properties().First().Name,
			};
		}

		// the frame shown around the player's profile: "default" or a frame of the userFrameDefinition, kept with the account
		private void UserFrameChange(JObject request)
		{
			string frameId = (string)request["frameId"];
			if (server.Definition("userFrameDefinition")["frames"][frameId ?? ""] == null)
			{
				throw new Refusal(Refusal.RewardNotExist, "no frame " + frameId);
			}
			account["frameId"] = frameId;
		}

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

		// a share counted in the Kakao quota of its kind; the rewardDefinition's share reward of the day while its dayLimit is
		// not reached
		private void KakaoShareRewardGet(JObject request, JToken data)
		{
			JObject quota = KakaoSend(((string)request["type"]).ToLowerInvariant(), (string)request["kakaoId"]);
			var shares = (JArray)server.Definition("rewardDefinition")["rewardByKakaoShare"];
			JToken share = shares[Server.UtcNow.DayOfYear % shares.Count];
			data["reward"] = null;
			if (Counted(account["kakaoShareCntInfo"]) < (int)share["dayLimit"])
			{
				account["kakaoShareCntInfo"] = Daily(account["kakaoShareCntInfo"]);
				data["reward"] = share["reward"];
				Give(new JArray(share["reward"]));
			}
			data["kakaoShareCntInfo"] = account["kakaoShareCntInfo"]?.DeepClone();
			data["kakaoSendQuota"] = quota;
		}

		// a Kakao message to a friend counted in the generalDefinition's daily quota of its kind (invite, msg, group) and its
		// wait for the same friend; the kept quota as it then is
		private JObject KakaoSend(string kind, string friend)
		{
			JToken limits = server.Definition("generalDefinition")["kakaoMsgQuota"];
			string name = char.ToUpperInvariant(kind[0]) + kind.Substring(1);
			var quota = (JObject)state["kakaoSendQuota"];
			var info = (JObject)(quota[kind + "Info"] as JObject ?? (quota[kind + "Info"] = new JObject { ["sendMap"] = new JObject() }));
			friend = friend ?? "";
			JToken last = info["sendMap"][friend];
			if (Counted(info["cnt"]) >= (int)limits["daily" + name + "Quota"])
			{
				throw new Refusal(Refusal.NotEnough, "daily kakao quota used");
			}
			if (last != null && Time(last).AddMinutes((int)limits["same" + name + "QuotaMin"]) > Server.UtcNow)
			{
				throw new Refusal(Refusal.NotEnough, "sent to " + friend + " a short while ago");
			}
			info["sendMap"][friend] = Now();
			info["cnt"] = Daily(info["cnt"]);
			return (JObject)quota.DeepClone();
		}

		// the rewardDefinition's invite reward of the index, once, when as many friends were invited as it asks
		// (CAccount.CanGetRecvKakaoInviteReward); the claim kept in the account's kakaoInviteRewardInfo
		private void KakaoInviteRewardGet(JObject request, JToken data)
		{
			int index = (int)request["index"];
			var rewards = (JArray)server.Definition("rewardDefinition")["rewardByKakaoInvite"];
			var info = (JObject)(account["kakaoInviteRewardInfo"] as JObject ?? (account["kakaoInviteRewardInfo"] = new JObject { ["recvIdx"] = new JObject() }));
			int invited = (state["kakaoSendQuota"]["inviteInfo"]?["sendMap"] as JObject)?.Count ?? 0;
			if (index < 0 || index >= rewards.Count || info["recvIdx"][index.ToString()] != null || invited < (int)rewards[index]["inviteCnt"])
			{
				throw new Refusal(Refusal.RewardNotExist, "no invite reward " + index);
			}
			info["recvIdx"][index.ToString()] = true;
			Give(new JArray(rewards[index]["reward"]));
			data["kakaoInviteRewardInfo"] = info.DeepClone();
			data["reward"] = rewards[index]["reward"].DeepClone();
		}

		// a DailyInitValue one more than counted today
		private JObject Daily(JToken counted)
		{
			return new JObject { ["value"] = Counted(counted) + 1, ["lastDtm"] = Now(), ["dailyInitHour"] = null };
		}

		// a DailyInitValue's count today (DailyInitValue.GetCurrentValue: none when last counted on an earlier day)
		private int Counted(JToken counted)
		{
			return counted == null || !Today(counted["lastDtm"]) ? 0 : (int)counted["value"];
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
			if (Today(info["lastGetDtm"]))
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
			if (sendable != null && Time(sendable) > Server.UtcNow)
			{
				throw new Refusal(Refusal.NotEnough, "sent to " + friend + " today");
			}
			info["roulettes"][rId] = have - 1;
			// the sender's own roll of it (MessengerTalkPanel.GetSendRewardRoulette), not for one sent to the admin
			if (friend != (string)server.Definition("messengerDefinition")["messengerAdminId"])
			{
				Kept("sendRolls")[rId] = ((int?)Kept("sendRolls")[rId] ?? 0) + 1;
			}
			var map = (JObject)(info["sendableDtmMap"] as JObject ?? (info["sendableDtmMap"] = new JObject()));
			int hour = (int)server.Definition("generalDefinition")["dailyInitHour"];
			DateTime next = Day(Server.UtcNow).AddDays(1).AddHours(hour).AddMinutes(-9 * 60);
			map[friend] = next.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
			data["rouletteInfo"] = info.DeepClone();
		}

		// the reward of a message the server delivered (its rewardInfo), or of an SDK gift, once
		private void MessengerRewardGet(JObject request, JToken data)
		{
			string id = (string)request["messengerRewardId"];
			var given = (JObject)state["messengerRewards"];
			JToken reward = given[id] ?? server.Gift((int?)request["seltariaId"] ?? 0);
			if (reward == null || Claimed(id))
			{
				throw new Refusal(Refusal.RewardNotExist, "no reward " + id);
			}
			((JArray)state["claimed"]).Add(id);
			given.Remove(id);
			Give(new JArray(reward));
			data["reward"] = reward.DeepClone();
		}

		// a message's reward claimed already
		private bool Claimed(string id)
		{
			return ((JArray)state["claimed"]).Any(c => (string)c == id);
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

		// an event's rewards, counted in its info: an attendance's slot of its table for the days attended (rolling over), once
		// a day; a login event's reward of loginEventRewards for the days claimed, once a day until all are claimed; a
		// research's rewards, once, after its answers were sent
		private void EventRewardGet(JObject request, JToken data)
		{
			string type = (string)request["type"];
			string eventId = (string)request["eventId"];
			JObject events = server.Definition("eventDefinition");
			JObject kept = state["events"][eventId] as JObject;
			int cnt = kept == null ? 0 : int.Parse((string)kept["cnt"]);
			int index = cnt;
			JArray rewards = null;
			switch (type)
			{
				case "attend":
					var table = events["attendReward"][eventId]?["table"] as JArray;
					index = table == null ? 0 : cnt % table.Count;
					rewards = table == null ? null : new JArray(Granted(table[index]));
					break;
				case "login":
					var days = events["loginEventRewards"][eventId]?["eventRewards"] as JArray;
					rewards = days == null || cnt >= days.Count ? null : new JArray(Granted(days[cnt]));
					break;
				case "research":
					rewards = kept != null || state["research"][eventId] == null ? null : new JArray(events["researchRewards"][eventId]?["rewards"]?.Select(Granted) ?? new JObject[0]);
					break;
			}
			if (rewards == null || (kept != null && Today(kept["lastRecvDtm"])))
			{
				throw new Refusal(Refusal.RewardNotExist, "no " + type + " reward of " + eventId + " now");
			}
			kept = new JObject { ["id"] = kept?["id"] ?? server.NewId(), ["type"] = type, ["eventId"] = eventId, ["cnt"] = (cnt + 1).ToString(), ["lastRecvDtm"] = Now() };
			state["events"][eventId] = kept;
			Give(rewards);
			data["rewards"] = rewards;
			data["eventInfos"] = new JArray(kept.DeepClone());
			data["rewardIdx"] = index;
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

		// the progress of every mission the player made (Progress), with the rewards received so far
		private void MissionUpdate(JToken data)
		{
			foreach (JProperty mission in ((JObject)server.Definition("missionDefinition")["missions"]).Properties())
			{
				Mission(mission.Name);
			}
			data["missionInfo"] = MissionInfo();
		}

		// the kept missions as a reply carries them (CMission)
		internal JObject MissionInfo()
		{
			return new JObject { ["map"] = state["missions"].DeepClone() };
		}

		// the rewards of the missions' phases their progress reached and not yet received; refused when there are none
		private void MissionRewards(IEnumerable<string> keys, JToken data)
		{
			var missions = (JObject)server.Definition("missionDefinition")["missions"];
			var rewards = new JArray();
			foreach (string key in keys)
			{
				JObject progress = Mission(key);
				var phases = (JArray)missions[key]?["phases"];
				while (phases != null && (int)progress["rewardCnt"] < phases.Count && (int)progress["val"] >= (int)phases[(int)progress["rewardCnt"]]["mParam"])
				{
					foreach (JToken reward in phases[(int)progress["rewardCnt"]]["rewards"])
					{
						rewards.Add(Granted(reward));
					}
					progress["rewardCnt"] = (int)progress["rewardCnt"] + 1;
					progress["lastRecvDtm"] = Now();
				}
			}
			if (rewards.Count == 0)
			{
				throw new Refusal(Refusal.RewardNotExist, "no mission reward");
			}
			Give(rewards);
			data["rewards"] = rewards;
			data["missionInfo"] = MissionInfo();
		}

		// new slots, kept: a costume of each gacha bundle of the stockDefinition's row for the chapters the character cleared,
		// drawn by the bundle's probs; a forced refresh uses one of the VIP level's free refreshes of the day, else takes the
		// gachaRefreshCosts gems of the day's paid refreshes so far; unforced, the kept box until it expires, with its draws
		private void LuckyBoxSlotUpdate(JObject request, JToken data)
		{
			Template(data);
			bool force = (bool)request["force"];
			if (force)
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
			JToken kept = state["luckyBoxes"][characterId];
			if (!force && kept != null && Time(kept["expire"]) > Server.UtcNow)
			{
				data["luckyBoxSlots"] = kept.DeepClone();
				return;
			}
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
			JToken scores = character["singleModeScoreMap"];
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
			return Server.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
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
			JArray others = Others();
			foreach (JToken member in family["members"])
			{
				string id = (string)member["aId"];
				JToken detail = id == me ? mine : server.TcpTemplate("SFamilyJoinMember", Member(new JObject(), id, others))["detailInfo"];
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
						// a declined request is not asked again
						JObject declined = Kept("declinedJoins");
						((JArray)(declined[(string)request["familyId"]] ?? (declined[(string)request["familyId"]] = new JArray()))).Add(memberId);
						return;
					}
					members.Add(new JObject { ["aId"] = memberId, ["authType"] = FamilyAuths[0] });
					Member(values, memberId, Others());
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

		// the values naming a member of the family the player made: the other player of that id (of others, data/players.json)
		// by name and level, else the id
		private JObject Member(JObject values, string id, JArray others)
		{
			JToken player = others.FirstOrDefault(p => (string)p["id"] == id);
			values["joinMemberId"] = id;
			values["joinMemberName"] = (string)player?["name"] ?? id;
			values["joinMemberLev"] = player == null ? 1 : Players.Lev(server.Definition("expDefinition"), (int)player["exp"]);
			return values;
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
			var today = used != null && used.Type != JTokenType.Null && Today(used["lastDtm"]) ? (JArray)used["list"] : new JArray();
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
			JProperty fever = events.Properties().FirstOrDefault(e => (string)e.Value["type"] == "gemFevertime" && Time(e.Value["endDate"]) > Server.UtcNow);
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
			DateTime utc = when == null || when.Type == JTokenType.Null ? Server.UtcNow : Time(when);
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

		// the enqueteDefinition's reward of the type chosen for the rank of the player's pick among its day's votes, once a pick;
		// on the pick's day once its vote has closed (out of startClock..endClock KST, as CEnqueteDefinition.GetEnqueteState)
		private void EnqueteRewardGet(JObject request, JToken data)
		{
			JObject enquete = server.Definition("enqueteDefinition");
			int hour = Kst(Server.UtcNow).Hour;
			bool playing = hour >= (int)enquete["startClock"] && hour < (int)enquete["endClock"];
			string mine = (string)account["selectedEnqueteIdx"];
			JObject day = EnqueteDay(account["selectedEnqueteDT"]);
			var votes = (JObject)day["votes"];
			JToken reward = null;
			if (day == EnqueteDay(null) && !playing && votes[mine ?? ""] != null)
			{
				int rank = 1 + votes.Properties().Count(p => (int)p.Value > (int)votes[mine]);
				JToken rewards = enquete["reward"].FirstOrDefault(r => (int)r["rank"] == rank)?["rewards"];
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
			if (kept == null || (kept["completeBoxDt"].Type != JTokenType.Null && Time(kept["completeBoxDt"]).AddHours((int)definition["boxRewardGetHour"]) < Server.UtcNow))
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
			if (familyId == null || familyId != (string)account["fId"] || reward == null || (boasts[type] != null && Today(boasts[type]["dtm"])))
			{
				throw new Refusal(Refusal.RewardNotExist, "no boast to send");
			}
			boasts[type] = new JObject { ["msg"] = request["msg"], ["dtm"] = Now(), ["time"] = new DateTimeOffset(Server.UtcNow).ToUnixTimeMilliseconds() };
			Kept("familyBoasts")[familyId] = boasts;
			Give(new JArray(reward));
			data["reward"] = reward.DeepClone();
		}

		// the player's kept boasts and messages join the family chat's new messages, once a run (as the other players' do)
		private void FamilyChat(JObject request, JToken data)
		{
			string familyId = (string)request["familyId"];
			foreach (JProperty boast in (Kept("familyBoasts")[familyId ?? ""] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
			{
				if (deliveredChat.Add(familyId + "|" + boast.Name + "|" + boast.Value["dtm"]))
				{
					((JArray)data["newMsgList"]).Add(new JObject { ["type"] = "Boast", ["msg"] = boast.Value["msg"], ["sender"] = state["accountId"], ["time"] = boast.Value["time"] }.ToString(Newtonsoft.Json.Formatting.None));
				}
			}
			var msgs = (JArray)(Kept("familyMsgs")[familyId ?? ""] ?? new JArray());
			for (int i = 0; i < msgs.Count; i++)
			{
				if (deliveredChat.Add(familyId + "|msg|" + i))
				{
					((JArray)data["newMsgList"]).Add(msgs[i].ToString(Newtonsoft.Json.Formatting.None));
				}
			}
		}

		// the player's message kept for the family's chat; the game shows it in this run's chat already
		private void FamilySendMsg(JObject request)
		{
			string familyId = (string)request["familyId"];
			deliveredChat.Add(familyId + "|msg|" + KeepFamilyMsg(familyId, "Normal", request["msg"]));
		}

		// a message of the player's kept for the family's chat (FamilyGetMsg): its index there
		private int KeepFamilyMsg(string familyId, string type, JToken msg)
		{
			var msgs = (JArray)(Kept("familyMsgs")[familyId] ?? (Kept("familyMsgs")[familyId] = new JArray()));
			msgs.Add(new JObject { ["type"] = type, ["msg"] = msg, ["sender"] = state["accountId"], ["time"] = new DateTimeOffset(Server.UtcNow).ToUnixTimeMilliseconds() });
			return msgs.Count - 1;
		}

		// the familyDefinition's celebrateReward of the boast's type, once for each member's boast of a day (not the player's own);
		// the celebration kept for the family's chat as a Celebrate message whose msg is the boast owner's id
		private void FamilySendCelebrate(JObject request, JToken data)
		{
			string to = (string)request["to"], type = (string)request["boastType"], familyId = (string)request["familyId"];
			string key = familyId + "|" + to + "|" + type + "|" + Day(Server.UtcNow).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
			JToken reward = server.Definition("familyDefinition")["celebrateReward"][type ?? ""];
			if (reward == null || to == (string)state["accountId"] || Kept("celebrated")[key] != null)
			{
				throw new Refusal(Refusal.RewardNotExist, "boast celebrated already");
			}
			Kept("celebrated")[key] = Now();
			KeepFamilyMsg(familyId ?? "", "Celebrate", to);
			Give(new JArray(reward));
			data["reward"] = reward.DeepClone();
		}

		// a hot deal paid through billing: the rewards of the eventDefinition's hotdeal sold as the product bought, once: its
		// event kept in the account's purchasedHotdeal
		private void HotDealPurchase(JObject request, JToken data)
		{
			JProperty deal = ((JObject)server.Definition("eventDefinition")["hotdeal"]).Properties().FirstOrDefault(d => (string)d.Value["seltariaPid"] == (string)request["defKey"]);
			var purchased = (JArray)(account["purchasedHotdeal"] as JArray ?? (account["purchasedHotdeal"] = new JArray()));
			if (deal == null || purchased.Any(id => (string)id == deal.Name))
			{
				throw new Refusal(Refusal.RewardNotExist, "no hot deal " + request["defKey"]);
			}
			purchased.Add(deal.Name);
			var rewards = new JArray(deal.Value["rewards"].Select(Granted));
			Give(rewards);
			data["rewards"] = rewards;
			data["purchasedHotdeal"] = purchased.DeepClone();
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

		// a stage cleared with the fans the show moved: its rewards of the stars earned, kept; the clear counted for the missions
		// and the running drop events' tokens dropped
		private void SingleModeStageClear(JObject request, JToken data)
		{
			JToken stage = Stage(request);
			int stars = stage["clear_cond"].Count(c => (int)c <= (int)request["fanCnt"]);
			if (stars == 0)
			{
				throw new Refusal(Refusal.NotEnough, "too few fans to clear the stage");
			}
			JArray rewards = StageRewards(stage, stars);
			data["event"] = DropTokens(stars, rewards);
			Progress("worldTour", 1);
			Give(rewards);
			data["rewards"] = rewards;
			// a three-star clear brings the outfit for the stage's best dressers
			if (request["costumes"] is JArray worn && worn.Count > 0)
			{
				((JObject)(state["bestDressers"][characterId] ?? (state["bestDressers"][characterId] = new JObject())))[StagePK(request)] = worn;
			}
		}

		// the characters of the selected one's gender whose three-star clear brought an outfit for the stage, with the
		// player's name and level
		private void BestDresserListGet(JObject request, JToken data)
		{
			string stage = StagePK(request);
			data["infos"] = new JArray(state["characters"].Where(c => (string)c["gender"] == (string)state["gender"] && state["bestDressers"][(string)c["id"]]?[stage] != null)
				.Select(c => new JObject
				{
					["id"] = state["accountId"],
					["name"] = state["accountName"],
					["lev"] = Players.Lev(server.Definition("expDefinition"), (int)account["exp"]),
					["costumes"] = state["bestDressers"][(string)c["id"]][stage].DeepClone(),
				}));
		}

		// cnt plays of a cleared stage at once (more than one needs the VIP level's autoPlay3): the single mode's energy cost cnt
		// times, and a list of the rewards of the stars kept for the stage for each play, kept
		private void SingleModeStageAutoClear(JObject request, JToken data)
		{
			int cnt = (int)request["cnt"];
			JToken stage = Stage(request);
			int stars = (int?)character["singleModeScoreMap"]?[StagePK(request)] ?? 0;
			if (stars == 0 || cnt < 1 || (cnt > 1 && !(bool)VipReward()["autoPlay3"]))
			{
				throw new Refusal(Refusal.RewardNotExist, "no auto clear of " + cnt + " for the stage");
			}
			data["energy"] = UseEnergy("energyCostSingleMode", cnt);
			var lists = new JArray();
			for (int i = 0; i < cnt; i++)
			{
				JArray rewards = StageRewards(stage, stars);
				data["event"] = DropTokens(stars, rewards);
				Give(rewards);
				lists.Add(rewards);
			}
			Progress("worldTour", cnt);
			data["rewards"] = lists;
		}

		// a chapter's star reward of the singleModeDefinition's starRewards, once the chapter's stages (its outros aside, as
		// CCharacter.GetSingleModeTotalScoreInChapter counts them) hold its starCnt stars; once: kept in the character's
		// singleStarRewardGetStates (chapterIdx * 10 + rewardIdx)
		private void SingleStarRewardGet(JObject request, JToken data)
		{
			int chapter = (int)request["chapterIdx"], index = (int)request["rewardIdx"];
			var claims = (JArray)(character["singleStarRewardGetStates"] as JArray ?? (character["singleStarRewardGetStates"] = new JArray()));
			JToken reward = server.Definition("singleModeDefinition_" + state["gender"])["starRewards"][chapter.ToString()]?["rewards"]?.ElementAtOrDefault(index);
			int stars = ((character["singleModeScoreMap"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
				.Where(s => int.Parse(s.Name) / 10000 == chapter && int.Parse(s.Name) % 100 < 5).Sum(s => (int)s.Value);
			if (reward == null || index < 0 || claims.Any(c => (int)c == chapter * 10 + index) || stars < (int)reward["starCnt"])
			{
				throw new Refusal(Refusal.RewardNotExist, "no star reward " + chapter + "/" + index);
			}
			claims.Add(chapter * 10 + index);
			var rewards = new JArray(Granted(reward));
			Give(rewards);
			data["rewards"] = rewards;
		}

		// an outro's rewards (the stage's of one star), once: the stage then counts as cleared with one star
		private void SingleModeStageOutroRewardGet(JObject request, JToken data)
		{
			JToken stage = Stage(request);
			var scores = (JObject)character["singleModeScoreMap"];
			if (scores[StagePK(request)] != null)
			{
				throw new Refusal(Refusal.RewardNotExist, "outro seen " + StagePK(request));
			}
			scores[StagePK(request)] = 1;
			JArray rewards = StageRewards(stage, 1);
			Give(rewards);
			data["rewards"] = rewards;
			data["singleModeScoreMap"] = scores.DeepClone();
		}

		// the request's stage of the selected character's gender
		private JToken Stage(JObject request)
		{
			JToken stage = server.Definition("singleModeDefinition_" + state["gender"])["stages"][StagePK(request)];
			if (stage == null)
			{
				throw new Refusal(Refusal.RewardNotExist, "no stage " + StagePK(request));
			}
			return stage;
		}

		// CSingleModeDefinition.GetStagePK of the request's stage
		private static string StagePK(JObject request)
		{
			return ((int)request["chapterIdx"] * 10000 + (int)request["npcIdx"] * 100 + (int)request["stageNum"]).ToString();
		}

		// the stage's rewards of the stars earned or fewer, each drawn by its prob (in percent)
		private JArray StageRewards(JToken stage, int stars)
		{
			return new JArray(stage["rewards"].Where(r => (int)r["star"] <= stars && random.Next(100) < ((int?)r["prob"] ?? 100)).Select(Granted));
		}

		// a reward of a definition as given: a costume with its new item, a costume's design with its item of cnt 0
		private JObject Granted(JToken reward)
		{
			string type = (string)reward["type"];
			if (type == "design")
			{
				JObject design = Costume((string)reward["param"][0]);
				design["type"] = type;
				design["item"]["cnt"] = 0;
				return design;
			}
			return type == "costume" ? Costume((string)reward["param"][0]) : new JObject { ["type"] = reward["type"], ["param"] = reward["param"].DeepClone() };
		}

		// the tokens the running drop events drop for a stage clear (each drop of a "stage" dropInfo: its cnt for the stars
		// earned, the last past its length), kept in the event's info and shown among the rewards; that info, or null when no
		// drop event runs
		private JToken DropTokens(int stars, JArray rewards)
		{
			JObject events = server.Definition("eventDefinition");
			JToken dropped = null;
			foreach (JProperty drop in ((JObject)events["drop"]).Properties().Where(d => Running(events["events"][d.Name])))
			{
				JObject kept = EventInfo(drop.Name, "drop");
				foreach (JToken token in drop.Value["drops"].Where(t => t["dropInfo"].Any(info => ((string)info).StartsWith("stage"))))
				{
					var cnts = (JArray)token["cnt"];
					int cnt = (int)cnts[Math.Min(stars, cnts.Count) - 1];
					Token(kept, (string)token["id"], cnt);
					rewards.Add(new JObject { ["type"] = "eventToken", ["param"] = new JArray(token["id"], cnt) });
				}
				dropped = kept.DeepClone();
			}
			return dropped;
		}

		// an event of the eventDefinition between its start and end dates
		private static bool Running(JToken eventDefinition)
		{
			return eventDefinition != null && Time(eventDefinition["startDate"]) <= Server.UtcNow && Server.UtcNow < Time(eventDefinition["endDate"]);
		}

		// a step of the player's progress counted for every mission whose code leads to that screen (its code's nextStage)
		private void Progress(string nextStage, int count)
		{
			JObject definition = server.Definition("missionDefinition");
			foreach (JProperty mission in ((JObject)definition["missions"]).Properties().Where(m => (string)definition["code"][(string)m.Value["code"]]?["nextStage"] == nextStage))
			{
				JObject progress = Mission(mission.Name);
				progress["val"] = (int)progress["val"] + count;
			}
		}

		// a mission's kept progress; a daily one's starts again on a new day
		private JObject Mission(string key)
		{
			var kept = (JObject)state["missions"];
			JObject progress = kept[key] as JObject;
			bool daily = (string)server.Definition("missionDefinition")["missions"][key]?["tab"] == "daily";
			if (progress == null || (daily && (progress["startDtm"] == null || !Today(progress["startDtm"]))))
			{
				kept[key] = progress = new JObject { ["val"] = 0, ["rewardCnt"] = 0 };
				if (daily)
				{
					progress["startDtm"] = Now();
				}
			}
			return progress;
		}

		// a time on the current day (DailyInitValue's day: from the generalDefinition's dailyInitHour, KST)
		private bool Today(JToken time)
		{
			return time != null && time.Type != JTokenType.Null && Day(Time(time)) == Day(Server.UtcNow);
		}

		// the rewards of a VIP level the account reached, once (vipAchieveRewardMap)
		private void VipAchieveRewardGet(JObject request, JToken data)
		{
			int level = (int)request["vipLevel"];
			var claimed = (JObject)(account["vipAchieveRewardMap"] as JObject ?? (account["vipAchieveRewardMap"] = new JObject()));
			JArray rewards = level < 1 || level > VipLevel() ? null : (JArray)server.Definition("membershipDefinition")["vipReward"][level - 1]["achieveRewards"];
			if (rewards == null || rewards.Count == 0 || (bool?)claimed[level.ToString()] == true)
			{
				throw new Refusal(Refusal.RewardNotExist, "no VIP " + level + " reward");
			}
			claimed[level.ToString()] = true;
			Give(rewards);
			data["vipAchieveRewardMap"] = claimed.DeepClone();
			data["rewards"] = rewards;
		}

		// the daily rewards of the account's VIP level, once a day (lastVipDailyRewardDtm)
		private void VipDailyRewardGet(JToken data)
		{
			var rewards = (JArray)VipReward()["dailyRewards"];
			if (rewards.Count == 0 || Today(account["lastVipDailyRewardDtm"]))
			{
				throw new Refusal(Refusal.RewardNotExist, "VIP daily reward received today");
			}
			account["lastVipDailyRewardDtm"] = Now();
			Give(rewards);
			data["lastVipDailyRewardDtm"] = account["lastVipDailyRewardDtm"];
			data["rewards"] = rewards;
		}

		// the monthly membership paid for: its 30 days start now (mVipInfo, a day's claim each), with the cashMonthlyReward's
		// instant gems and the costume of the month; refused while one runs
		private void MembershipMonthlyStart(JToken data)
		{
			JObject definition = server.Definition("membershipDefinition");
			if (MembershipDay() >= 0)
			{
				throw new Refusal(Refusal.RewardNotExist, "monthly membership running");
			}
			account["mVipInfo"] = new JObject { ["startDtm"] = Now(), ["status"] = new JArray(Enumerable.Range(0, 31).Select(day => false)) };
			var rewards = new JArray(new JObject { ["type"] = "gem", ["param"] = new JArray(definition["cashMonthlyReward"]["instantGem"]) });
			JToken costume = definition["costumeMonthlyReward"].FirstOrDefault(Running)?["reward"];
			if (costume != null)
			{
				rewards.Add(Granted(costume));
			}
			Give(rewards);
			data["mVipInfo"] = account["mVipInfo"].DeepClone();
			data["rewards"] = rewards;
		}

		// the membership's daily gems, once a day while it runs
		private void MembershipRewardGet(JToken data)
		{
			int day = MembershipDay();
			JToken status = account["mVipInfo"]?["status"];
			if (day < 0 || day >= status.Count() || (bool)status[day])
			{
				throw new Refusal(Refusal.RewardNotExist, "no monthly membership reward today");
			}
			status[day] = true;
			var rewards = new JArray(new JObject { ["type"] = "gem", ["param"] = new JArray(server.Definition("membershipDefinition")["cashMonthlyReward"]["dailyGem"]) });
			Give(rewards);
			data["mVipInfo"] = account["mVipInfo"].DeepClone();
			data["rewards"] = rewards;
		}

		// the day of the running monthly membership from 0 (CAccount.IsMonthlyVipReceivable's index), -1 when none runs (its
		// end: the start's KST day 30 days on, as CAccount.IsMonthlyVipJoined)
		private int MembershipDay()
		{
			JToken info = account["mVipInfo"];
			if (info == null || info.Type == JTokenType.Null || Kst(Server.UtcNow) >= Kst(Time(info["startDtm"])).AddDays(30).Date)
			{
				return -1;
			}
			return (Day(Server.UtcNow) - Day(Time(info["startDtm"]))).Days;
		}

		// a tutorial done, added to the account's completedTutorialList (kept for the next log-in): the rewards its phases name
		// given the first time
		private void TutorialDone(JObject request, JToken data)
		{
			string tId = (string)request["tId"];
			var done = (JArray)(account["completedTutorialList"] as JArray ?? (account["completedTutorialList"] = new JArray()));
			var rewards = new JArray();
			if (!done.Any(t => (string)t == tId))
			{
				done.Add(tId);
				rewards = new JArray(((request["rewards"] as JArray) ?? new JArray()).Select(Granted));
				if (tId == "Contest")
				{
					// the tutorial's contest ranks the player first: that rank's reward of the contest in force, which
					// ContestFinalElectionPanel showed and applied itself (so not among the rewards the reply shows again)
					string ingameRew = (string)server.ContestInForce((string)state["gender"] ?? "w")["ingameRew"];
					Give((JArray)server.ContestDefinition()["rewards"][ingameRew][0]);
				}
			}
			Give(rewards);
			data["rewards"] = rewards;
		}

		// a survey's answers, one a question of its researchDefinition, kept once (EventRewardGet then gives its reward)
		private void ResearchAnswerSend(JObject request)
		{
			string researchId = (string)request["researchId"];
			var questions = server.Definition("researchDefinition")[researchId ?? ""] as JArray;
			var answers = request["answers"] as JArray;
			if (questions == null || answers == null || answers.Count != questions.Count || state["research"][researchId] != null)
			{
				throw new Refusal(Refusal.RewardNotExist, "no survey " + researchId + " to answer");
			}
			state["research"][researchId] = answers;
		}

		// rewards the client applies itself (CReward.ApplyReward): the account's assets and energy kept the same
		private void Give(JArray rewards)
		{
			JObject levels = server.Definition("expDefinition");
			int lev = Players.Lev(levels, (int)account["exp"]);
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
			LevelUp(lev, Players.Lev(levels, (int)account["exp"]));
		}

		// a level-up from the level before: the energy the client adds itself (CAccount's energyLevelUpReward), and the level
		// reached is the progress of every mission whose code's phases are levels
		private void LevelUp(int before, int lev)
		{
			if (lev <= before)
			{
				return;
			}
			AddEnergy((int)server.Definition("generalDefinition")["energy"]["energyLevelUpReward"]);
			JObject definition = server.Definition("missionDefinition");
			foreach (JProperty mission in ((JObject)definition["missions"]).Properties().Where(m => (string)definition["code"][(string)m.Value["code"]]?["phaseType"] == "level"))
			{
				Mission(mission.Name)["val"] = lev;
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
			data["missionInfo"] = MissionInfo();
			data["kakaoSendQuota"] = state["kakaoSendQuota"].DeepClone();
			data["avatarIconUrl"] = AvatarIconUrl();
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

		// each costume's palettes set by slot, for the dyeCost of its type and grade (free: the tutorial's dye)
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
			if ((bool?)request["isTutorial"] != true)
			{
				Move(delta, "money", -cost);
			}
			data["changedItems"] = changed;
			data["assetDeltaInfo"] = delta;
		}

		// a stage's clear count reset for the next price of clearCountResetPrice, as many times a day as the VIP level allows
		// (the reset itself is SingleMode's, before the reply)
		private void SingleModeClearCountCharge(JObject request, JToken data)
		{
			string pk = StagePK(request);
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

		// the membership's prototype of the account's VIP level
		private JToken VipReward()
		{
			return server.Definition("membershipDefinition")["vipReward"][VipLevel() - 1];
		}

		// the account's VIP level (CAccount.GetVipLevel): the levels its VIP exp reached, from 1
		private int VipLevel()
		{
			var levels = (JArray)server.Definition("membershipDefinition")["vipReward"];
			int exp = (int?)account["vipExp"] ?? 0;
			return Math.Max(1, levels.Count(l => (int)l["vipExp"] <= exp));
		}

		// the energy now: one more each energyRechargeSec since lastUpdate, up to the VIP level's maxEnergy (kept so)
		private JObject Energy()
		{
			JObject energy = (JObject)account["energy"];
			int max = (int)VipReward()["maxEnergy"];
			int recharge = (int)server.Definition("generalDefinition")["energy"]["energyRechargeSec"];
			int value = (int)energy["value"];
			DateTime last = Time(energy["lastUpdate"]);
			DateTime now = Server.UtcNow;
			if (value < max && recharge > 0)
			{
				int grown = (int)((now - last).TotalSeconds / recharge);
				value = Math.Min(max, value + grown);
				last = value >= max ? now : last.AddSeconds(grown * recharge);
			}
			account["energy"] = energy = new JObject { ["value"] = value, ["lastUpdate"] = last.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture) };
			return (JObject)energy.DeepClone();
		}

		// the energy after the generalDefinition's cost of that name, times over; a full one starts its timer now
		private JObject UseEnergy(string costName, int times = 1)
		{
			int cost = (int)server.Definition("generalDefinition")["energy"][costName] * times;
			JObject energy = Energy();
			if ((int)energy["value"] < cost)
			{
				throw new Refusal(Refusal.NotEnough, "not enough energy");
			}
			if ((int)energy["value"] >= (int)VipReward()["maxEnergy"])
			{
				energy["lastUpdate"] = Now();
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
			DateTime now = Server.UtcNow;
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

		// a contest's end (SContestEndStage): the rank kept as the contest's best, the rivals beaten counted for the contest
		// ranking, and the definition's reward of that rank given, as the client applies it (none past the ranks rewarded)
		internal JToken ContestEnd(string ingameRew, int rank)
		{
			JToken info = account["contestInfo"];
			info["maxRank"] = (int)info["maxRank"] > 0 ? Math.Min((int)info["maxRank"], rank) : rank;
			Progress("contest", 1);
			var ranks = (JArray)server.ContestDefinition()["rewards"][ingameRew];
			state["contestPoints"] = (int)state["contestPoints"] + Math.Max(0, (int)server.ContestDefinition()["maxUserCnt"] - rank);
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
