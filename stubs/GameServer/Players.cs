// Stand-in for the game server's other players: the few kept in data/players.json, whom the friend search and
// recommendation, the friend info, the messenger's messages, the family search and recommendation, the family's boasts, the
// photos to appraise and the rankings draw from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public static class Players
	{
		// what an account was handed once a run (a family member's boast: the game's family chat lasts a run):
		// "accountId|boast|playerId"
		private static readonly HashSet<string> delivered = new HashSet<string>();

		// the values a friend, messenger or family template names ($players, $player, $playerMsgs, $boasts, $followings, $blocked),
		// from the players, the request and the kept state
		public static void AddValues(string file, string packetName, JObject request, IDictionary<string, JToken> values)
		{
			JArray players = All(file);
			string accountId = (string)values["accountId"];
			switch (packetName)
			{
				case "FriendSearch":
					string text = (string)request["friendName"] ?? "";
					values["players"] = new JArray(players.Where(p => text.Length > 0 && ((string)p["name"]).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).Select(Friend));
					break;
				case "FriendRecommendGet":
					values["players"] = new JArray(players.Select(Friend));
					break;
				case "FriendFollowing":
					values["player"] = FriendById(players, (string)request["friendAccountId"]);
					break;
				case "FollowListGet":
					values["followings"] = Friends(players, values["followings"]);
					break;
				case "MessengerBlockListGet":
					values["blocked"] = Friends(players, values["blocked"]);
					break;
				case "FriendInfoGet":
					// the player's own account is known too, by the player's name
					players.Add(new JObject { ["id"] = accountId, ["name"] = values["accountName"], ["exp"] = (values["account"] as JObject)?["exp"], ["statusMsg"] = "" });
					values["players"] = new JArray(((request["friendAccountIds"] as JArray) ?? new JArray()).Select(id => FriendById(players, (string)id)));
					break;
				case "MessengerGetMsg":
					// a player's messages are delivered once for good (the game keeps its talks)
					JToken sender = players.FirstOrDefault(p => (string)p["id"] == (string)request["friendId"]);
					var given = (JArray)values["delivered"];
					bool first = sender != null && !given.Any(id => (string)id == (string)sender["id"]);
					if (first)
					{
						given.Add(sender["id"]);
					}
					values["playerMsgs"] = first ? sender["msgs"] : new JArray();
					break;
				case "FamilyRecommandListGet":
					int maxMembers = (int)JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(file), "definitions", "familyDefinition.json")))["maxMemberCnt"];
					values["families"] = new JArray(Families(file).Where(f => (bool)f["p"] && (int)f["memberCnt"] < maxMembers));
					break;
				case "FamilySearch":
					// pOption: 0 any, 1 public, 2 private; regionIdx -1 any
					string name = (string)request["searchStr"] ?? "";
					int region = (int?)request["regionIdx"] ?? -1, pOption = (int?)request["pOption"] ?? 0;
					values["families"] = new JArray(Families(file).Where(f => ((string)f["name"]).IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0
						&& (region < 0 || (int)f["regionIdx"] == region) && (pOption == 0 || (bool)f["p"] == (pOption == 1))));
					break;
				case "FamilyJoinRequestListGet":
					// the players in no family ask to join the family the player made, until they are its members or declined
					JToken own = ((JObject)values["families"])[(string)request["familyId"] ?? ""];
					JToken declined = values.TryGetValue("declinedJoins", out JToken joins) ? joins[(string)request["familyId"] ?? ""] : null;
					values["players"] = new JArray(own == null ? Enumerable.Empty<JObject>() : players
						.Where(p => p["fId"].Type == JTokenType.Null && !own["members"].Any(m => (string)m["aId"] == (string)p["id"])
							&& !(declined?.Any(id => (string)id == (string)p["id"]) ?? false)).Select(Friend));
					break;
				case "FamilyGetMsg":
					values["boasts"] = new JArray(players
						.Where(p => p["boast"].HasValues && (string)p["fId"] == (string)request["familyId"] && delivered.Add(accountId + "|boast|" + p["id"]))
						.Select(p => new JObject { ["type"] = "Boast", ["msg"] = p["boast"].ToString(Formatting.None), ["sender"] = p["id"], ["time"] = new DateTimeOffset(Server.UtcNow).ToUnixTimeMilliseconds() }.ToString(Formatting.None)));
					break;
			}
		}

		// the other players
		public static JArray All(string file)
		{
			return File.Exists(file) ? (JArray)JObject.Parse(File.ReadAllText(file))["players"] : new JArray();
		}

		// the level an exp reaches (expDefinition's levTable)
		public static int Lev(JObject expDefinition, int exp)
		{
			return expDefinition["levTable"].Select((least, i) => (int)least <= exp ? i : 0).Max();
		}

		// the other players' families (CFamily)
		internal static IEnumerable<JToken> Families(string file)
		{
			return File.Exists(file) ? (JArray)JObject.Parse(File.ReadAllText(file))["families"] ?? new JArray() : new JArray();
		}

		// the kept players of the family a FamilyInfoGet answers are its members (the first its representative), at the level their exp reaches
		public static void AddMembers(string file, JObject expDefinition, string packetName, JToken data)
		{
			JToken family = data?["family"];
			if (packetName != "FamilyInfoGet" || family == null || !File.Exists(file))
				return;
			var members = (JArray)family["members"];
			int added = 0;
			foreach (JToken player in All(file).Where(p => (string)p["fId"] == (string)family["_id"]))
			{
				members.Add(new JObject { ["aId"] = player["id"] });
				data["memberMap"][(string)player["id"]] = new JObject { ["id"] = player["id"], ["name"] = player["name"], ["lev"] = Lev(expDefinition, (int)player["exp"]), ["aUrl"] = null, ["authType"] = added++ == 0 ? "represent" : "member" };
			}
		}

		// a player as the game's CFriend
		private static JObject Friend(JToken player)
		{
			return new JObject { ["id"] = player["id"], ["name"] = player["name"], ["exp"] = player["exp"], ["statusMsg"] = player["statusMsg"] };
		}

		// the kept players ([{id}]) as the game's CFriend
		private static JArray Friends(JArray players, JToken kept)
		{
			return new JArray(kept.Select(f => FriendById(players, (string)f["id"])));
		}

		// the player of that id, or one known by the id only
		private static JObject FriendById(JArray players, string id)
		{
			JToken player = players.FirstOrDefault(p => (string)p["id"] == id);
			return player != null ? Friend(player) : new JObject { ["id"] = id, ["name"] = id };
		}
	}
}
