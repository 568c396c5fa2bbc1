// A stand-in for the game's server and CDN, on 127.0.0.1 only.
// HTTP: GET /download/config.txt and the other files of data/download, POST /api/{PacketClassName}, GET /asset_bundle/{file}.
// TCP: the real-time link, one JSON object per line (see Tcp.cs).
// Every answer comes from a template under data/ whose "$field" marks are filled from the request
// and from the little state a job needs (account, characters, items, session id).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int httpPort = args.Length > 0 ? int.Parse(args[0]) : 22010;
			int tcpPort = args.Length > 1 ? int.Parse(args[1]) : httpPort + 1;
			using (Server server = Server.Start(httpPort, tcpPort))
			{
				Console.WriteLine("GameServer: http://127.0.0.1:" + httpPort + "/ tcp 127.0.0.1:" + tcpPort);
				var quit = new ManualResetEvent(false);
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
				AppDomain.CurrentDomain.ProcessExit += (s, e) => quit.Set();
				quit.WaitOne();
			}
		}
	}

	public sealed class Server : IDisposable
	{
		// the content types of the download folder's files
		private static readonly Dictionary<string, string> DownloadTypes = new Dictionary<string, string>
		{
			[".png"] = "image/png",
			[".jpg"] = "image/jpeg",
			[".html"] = "text/html; charset=utf-8",
			[".txt"] = "text/plain; charset=utf-8",
		};

		// for tests: how far the server's clock runs ahead of this machine's (a packet sent at another time of the day)
		public static TimeSpan ahead;

		internal static DateTime UtcNow
		{
			get { return DateTime.UtcNow + ahead; }
		}

		private static readonly Regex Mark = new Regex(@"\$(?:\{([A-Za-z_][A-Za-z0-9_]*)\}|([A-Za-z_][A-Za-z0-9_]*))");

		public readonly int httpPort;
		public readonly int tcpPort;
		public readonly string dataDir;

		private readonly HttpListener http = new HttpListener();
		private readonly TcpLink tcp;
		private readonly object stateLock = new object();
		private readonly System.Collections.Concurrent.ConcurrentDictionary<string, int> httpReceived = new System.Collections.Concurrent.ConcurrentDictionary<string, int>();

		// what the jobs need kept between requests
		private readonly JObject state = Fresh();

		// the state of a new player
		private static JObject Fresh()
		{
			return new JObject
			{
				["accountId"] = "local:1",
				["accountName"] = "",
				["sessionId"] = null,
				["characters"] = new JArray(),
				["items"] = new JObject(),      // characterId -> [CItem]
				["materials"] = new JObject(),  // characterId -> [CMaterial]
				["characterId"] = null,
				["gender"] = "w",
				["singleClearCounts"] = new JObject(),  // characterId -> {stagePK: clears}
				["singleResetCounts"] = new JObject(),  // characterId -> {stagePK: clear-count resets}
				["msgs"] = new JObject(),       // sender -> [CMessengerTalkElem] pushed to the player, until MessengerGetMsg reads them
				["blocked"] = new JArray(),     // [{id}] the players the player blocked in the messenger
				["followings"] = new JArray(),  // [{id}] the players the player follows
				["delivered"] = new JArray(),   // ids of the other players whose messages (data/players.json) were delivered
				["account"] = null,             // the CAccount the first Login gave, with its assets as the packets moved them
				["families"] = new JObject(),   // familyId -> CFamily the player made
				["auditions"] = new JObject(),  // adId/dayKey -> {characterId or rival id: {score, costumes}}
				["auditionPlays"] = new JObject(),  // adId/dayKey -> {characterId: plays}
				["auditionEntered"] = new JObject(),  // characterId -> adId of the play entered, until cleared
				["pictorials"] = new JObject(), // slot index -> {gender, jpg} the player's photos
				["appraisals"] = new JArray(),  // [CPictorialAppraisal] the player made
				["kakaoSendQuota"] = new JObject(), // CKakaoSendQuota
				["messengerRewards"] = new JObject(),  // reward id -> CReward of a message delivered, until claimed
				["claimed"] = new JArray(),     // reward ids claimed
				["familyMsgs"] = new JObject(), // familyId -> [CFamilyTalkElement] the player sent to the family's chat
				["events"] = new JObject(),     // eventId -> SEventInfo
				["missions"] = new JObject(),   // missionKey -> {val, rewardCnt, startDtm (daily), lastRecvDtm}
				["research"] = new JObject(),   // researchId -> [answer] the player sent
				["luckyBoxes"] = new JObject(), // characterId -> LuckyBoxSlots
				["appraised"] = new JArray(),   // [CPictorialAppraisal] of the player's photos by other players
				["pictorialBonusBox"] = false,  // a shot's bonus box offered, not yet opened
				["contestPoints"] = 0,          // rivals beaten in contests (the contest ranking's score)
				["rankings"] = new JObject(),   // rankingType[+"Friend"] -> {dtm, rank, prevRank} the player's rank last asked
				["bestDressers"] = new JObject(),  // characterId -> {stagePK: [costume ids] its three-star clear brought}
			};
		}

		private int nextId = 1;
		private readonly string stateFile;
		private readonly Ledger ledger;

		private Server(int httpPort, int tcpPort, string dataDir, string stateFile)
		{
			this.httpPort = httpPort;
			this.tcpPort = tcpPort;
			this.dataDir = dataDir;
			this.stateFile = stateFile;
			tcp = new TcpLink(this, tcpPort);
			ledger = new Ledger(this, state);
			Load();
		}

		// Starts the server in this process on the given loopback ports (tcpPort 0: httpPort + 1); Dispose or Stop ends it.
		// stateFile: where the state is kept between runs (none: it lasts as long as the server)
		public static Server Start(int httpPort, int tcpPort = 0, string dataDir = null, string stateFile = null)
		{
			var server = new Server(httpPort, tcpPort > 0 ? tcpPort : httpPort + 1, dataDir ?? Path.Combine(AppContext.BaseDirectory, "data"), stateFile);
			server.http.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
			server.http.Start();
			server.tcp.Start();
			new Thread(server.Serve) { IsBackground = true }.Start();
			return server;
		}

		public void Stop()
		{
			tcp.Stop();
			if (http.IsListening)
			{
				http.Stop();
			}
			http.Close();
			// a packet being answered is kept before the server is gone
			lock (stateLock)
			{
			}
		}

		public void Dispose()
		{
			Stop();
		}

		// for tests: the count of client packets of this name the real-time link received
		public int TcpReceived(string name)
		{
			return tcp.Received(name);
		}

		// for tests: the count of HTTP requests for this path (e.g. "/asset_bundle/base")
		public int HttpReceived(string path)
		{
			return httpReceived.TryGetValue(path, out int count) ? count : 0;
		}

		// for tests: a push to every client of the real-time link, and a lost link (every client's socket closed)
		public void TcpPush(string name, JObject data)
		{
			if (name == "SMessengerMsgReach")
			{
				lock (stateLock)
				{
					var unread = (JArray)(state["msgs"][(string)data["sender"]] ?? (state["msgs"][(string)data["sender"]] = new JArray()));
					unread.Add(data["talkElem"].DeepClone());
					ledger.Deliver(data);
				}
			}
			tcp.PushAll(name, data);
		}

		public void TcpDrop()
		{
			tcp.DropAll();
		}

		private void Serve()
		{
			while (http.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = http.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Handle(context));
			}
		}

		private void Handle(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			httpReceived.AddOrUpdate(path, 1, (_, count) => count + 1);
			int status = 200;
			byte[] body;
			string type = "application/json";
			try
			{
				if (path == "/download/config.txt")
				{
					body = Encoding.UTF8.GetBytes(FillText(File.ReadAllText(DataPath("config.txt")), Values(new JObject())));
				}
				else if (path.StartsWith("/api/") && context.Request.HttpMethod == "POST")
				{
					string text = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
					body = Encoding.UTF8.GetBytes(Answer(path.Substring(5), text, context.Request.Headers["X-Session"]).ToString(Formatting.None));
				}
				else if (path.StartsWith("/pictorial/") && path.Split('/').Length == 4)
				{
					// /pictorial/{accountId}/{index}.jpg
					string[] parts = path.Split('/');
					lock (stateLock)
					{
						body = ledger.Photo(Uri.UnescapeDataString(parts[2]), Path.GetFileNameWithoutExtension(parts[3]));
					}
					type = "image/jpeg";
					if (body == null)
					{
						status = 404;
						body = Encoding.UTF8.GetBytes("not found");
					}
				}
				else if (path.StartsWith("/download/"))
				{
					// the CDN's other files (data/download): the notices' pictures and pages
					string name = Uri.UnescapeDataString(path.Substring("/download/".Length));
					body = DataFile("download", name);
					type = DownloadTypes.TryGetValue(Path.GetExtension(name), out string known) ? known : "application/octet-stream";
					if (body == null)
					{
						status = 404;
						body = Encoding.UTF8.GetBytes("not found");
					}
				}
				else if (path.StartsWith("/asset_bundle/"))
				{
					body = AssetBundleFile(Uri.UnescapeDataString(path.Substring("/asset_bundle/".Length)));
					type = "application/octet-stream";
					if (body == null)
					{
						status = 404;
						body = Encoding.UTF8.GetBytes("not found");
					}
				}
				else
				{
					status = 404;
					body = Encoding.UTF8.GetBytes("not found");
				}
			}
			catch (Exception e)
			{
				status = 500;
				body = Encoding.UTF8.GetBytes(e.ToString());
			}
			try
			{
				context.Response.StatusCode = status;
				context.Response.ContentType = type;
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
				// the client went away
			}
		}

		private string DataPath(params string[] parts)
		{
			return Path.Combine(new[] { dataDir }.Concat(parts).ToArray());
		}

		// a definition table the server serves (data/definitions/{name}.json); a table may name the day ($today)
		internal JObject Definition(string name)
		{
			return (JObject)Fill(JToken.Parse(File.ReadAllText(DataPath("definitions", name + ".json"))), Values(new JObject()));
		}

		// the reward of the SDK's gift or coupon of that serial number (the SDK stand-in's sdkdata.json beside the program)
		internal JToken Gift(int sn)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "sdkdata.json");
			if (sn < 1 || !File.Exists(file))
			{
				return null;
			}
			JObject sdk = JObject.Parse(File.ReadAllText(file));
			return sdk["gifts"].Concat(((JObject)sdk["coupons"]).Properties().Select(p => p.Value)).FirstOrDefault(g => (int)g["sn"] == sn)?["reward"];
		}

		// a new id in the ObjectId form the game reads dates from: 8 hex digits of the UTC seconds, then 16 of a counter
		internal string NewId()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString("x8") + (nextId++).ToString("x16");
		}

		// the state of the last run, when a state file was given and holds one
		private void Load()
		{
			if (stateFile == null || !File.Exists(stateFile))
			{
				return;
			}
			JObject kept = JObject.Parse(File.ReadAllText(stateFile));
			foreach (JProperty p in ((JObject)kept["state"]).Properties())
			{
				state[p.Name] = p.Value;
			}
			state["sessionId"] = null;
			nextId = (int)kept["nextId"];
		}

		private void Save()
		{
			if (stateFile != null)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(stateFile)));
				File.WriteAllText(stateFile, new JObject { ["state"] = state, ["nextId"] = nextId }.ToString());
			}
		}

		// {"errorCode":0,"errorMessage":null,"now":ms,"data":{...}} for one HTTP packet, with "missionInfo":{"map":{...}} (the
		// kept missions) when it moved them;
		// a packet other than Login carrying another session id than the last Login gave is answered AuthorizeFail (2)
		public JObject Answer(string packetName, string requestJson, string sessionId = null)
		{
			long now = new DateTimeOffset(Server.UtcNow).ToUnixTimeMilliseconds();
			string template = DataPath("packets", packetName + ".json");
			if (packetName.IndexOfAny(new[] { '/', '\\', '.' }) >= 0 || !File.Exists(template))
			{
				return new JObject { ["errorCode"] = 404, ["errorMessage"] = "unknown packet " + packetName, ["now"] = now, ["data"] = null };
			}
			JObject request = string.IsNullOrWhiteSpace(requestJson) ? new JObject() : JObject.Parse(requestJson);
			JToken data;
			lock (stateLock)
			{
				if (sessionId != null && packetName != "Login" && sessionId != (string)state["sessionId"])
				{
					return new JObject { ["errorCode"] = 2, ["errorMessage"] = "session expired", ["now"] = now, ["data"] = null };
				}
				// a packet the real server would refuse leaves the state as it was
				var was = (JObject)state.DeepClone();
				try
				{
					Before(packetName, request);
					Dictionary<string, JToken> values = Values(request);
					Players.AddValues(DataPath("players.json"), packetName, request, values);	// the other players a friend, messenger or family packet draws from
					data = packetName == "DefinitionGet" ? DefinitionChanges(request) : Fill(JToken.Parse(File.ReadAllText(template)), values);
					ledger.Apply(packetName, request, data);
					Players.AddMembers(DataPath("players.json"), Definition("expDefinition"), packetName, data);	// a joined family's kept members
					After(packetName, request, data);
				}
				catch (Refusal refusal)
				{
					state.RemoveAll();
					was.Properties().ToList().ForEach(p => state.Add(p.Name, p.Value));
					return new JObject { ["errorCode"] = refusal.errorCode, ["errorMessage"] = refusal.Message, ["now"] = now, ["data"] = null };
				}
				Save();
				var reply = new JObject { ["errorCode"] = 0, ["errorMessage"] = null, ["now"] = now, ["data"] = data };
				if (!JToken.DeepEquals(state["missions"], was["missions"]))
				{
					reply["missionInfo"] = ledger.MissionInfo();
				}
				return reply;
			}
		}

		// the values a template may name: the server's own, then the request's fields
		private Dictionary<string, JToken> Values(JObject request)
		{
			var values = new Dictionary<string, JToken>();
			foreach (JProperty p in state.Properties())
			{
				values[p.Name] = p.Value;
			}
			string characterId = (string)state["characterId"];
			values["items"] = characterId != null && state["items"][characterId] != null ? state["items"][characterId] : new JArray();
			values["materials"] = characterId != null && state["materials"][characterId] != null ? state["materials"][characterId] : new JArray();
			JToken character = state["characters"].FirstOrDefault(c => (string)c["id"] == characterId);
			values["characterName"] = character?["name"];
			values["singleModeScoreMap"] = character?["singleModeScoreMap"] ?? new JObject();
			values["singleModeClearCountInfo"] = characterId != null ? state["singleClearCounts"][characterId] ?? new JObject() : new JObject();
			values["singleModeClearCountResetCountInfo"] = characterId != null ? state["singleResetCounts"][characterId] ?? new JObject() : new JObject();
			values["newId"] = "id" + nextId;
			values["port"] = httpPort;
			values["tcpPort"] = tcpPort;
			values["host"] = "127.0.0.1";
			DateTime now = Server.UtcNow;
			values["now"] = now.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
			values["nowMs"] = new DateTimeOffset(now).ToUnixTimeMilliseconds();
			values["nowSecs"] = new DateTimeOffset(now).ToUnixTimeSeconds();
			values["today"] = now.Date.ToString("yyyy-MM-ddTHH:mm:ssZ");
			values["tomorrow"] = now.Date.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ssZ");
			values["todayKey"] = now.Year * 10000 + now.Month * 100 + now.Day;	// a day's schedule (the audition's dayKey)
			foreach (JProperty p in request.Properties())
			{
				values[p.Name] = p.Value;
			}
			return values;
		}

		// the state a packet sets before its reply is made
		private void Before(string packetName, JObject request)
		{
			switch (packetName)
			{
				case "Login":
					if (request["accountId"] != null && (string)request["accountId"] != (string)state["accountId"])
					{
						state.RemoveAll();
						Fresh().Properties().ToList().ForEach(p => state.Add(p.Name, p.Value));
						state["accountId"] = request["accountId"];
					}
					state["sessionId"] = Guid.NewGuid().ToString("N");
					break;
				case "AccountNameSet":
					state["accountName"] = request["accountName"];
					break;
				case "CharacterCreate":
					state["characterId"] = "ch" + nextId++;
					state["gender"] = request["gender"];
					break;
				case "CharacterSelect":
					state["characterId"] = request["characterId"];
					state["gender"] = request["gender"];
					break;
			}
			SingleMode(packetName, request);
		}

		// world tour: a stage's stars (the best, by the stage's clear_cond), its clear count (plays entered) and its count resets, kept per character
		private void SingleMode(string packetName, JObject request)
		{
			string characterId = (string)state["characterId"];
			JToken character = state["characters"].FirstOrDefault(c => (string)c["id"] == characterId);
			if (character == null || request["chapterIdx"] == null || request["npcIdx"] == null)
			{
				return;
			}
			string pk = ((int)request["chapterIdx"] * 10000 + (int)request["npcIdx"] * 100 + (int)request["stageNum"]).ToString();
			var scores = (JObject)(character["singleModeScoreMap"] ?? (character["singleModeScoreMap"] = new JObject()));
			var counts = (JObject)(state["singleClearCounts"][characterId] ?? (state["singleClearCounts"][characterId] = new JObject()));
			var resets = (JObject)(state["singleResetCounts"][characterId] ?? (state["singleResetCounts"][characterId] = new JObject()));
			switch (packetName)
			{
				case "SingleModeStageClear":
					string file = DataPath("definitions", "singleModeDefinition_" + ((string)state["gender"] ?? "w") + ".json");
					JToken stage = JObject.Parse(File.ReadAllText(file))["stages"][pk];
					int stars = stage == null ? 3 : stage["clear_cond"].Count(c => (int)c <= (int)request["fanCnt"]);
					scores[pk] = Math.Max(stars, (int?)scores[pk] ?? 0);
					break;
				case "SingleModeStageEnter":
					counts[pk] = ((int?)counts[pk] ?? 0) + 1;
					break;
				case "SingleModeStageAutoClear":
					counts[pk] = ((int?)counts[pk] ?? 0) + (int)request["cnt"];
					break;
				case "SingleModeClearCountCharge":
					counts[pk] = 0;
					resets[pk] = ((int?)resets[pk] ?? 0) + 1;
					break;
			}
		}

		// the state a reply leaves: characters created, items and materials received
		private void After(string packetName, JObject request, JToken data)
		{
			string characterId = (string)state["characterId"];
			if (packetName == "CharacterCreate" && data["character"] is JObject character)
			{
				((JArray)state["characters"]).Add(character);
				var items = new JArray();
				foreach (JToken costume in (request["costumeIds"] as JArray) ?? new JArray())
				{
					items.Add(new JObject { ["id"] = NewId(), ["characterId"] = characterId, ["itemId"] = costume, ["cnt"] = 1 });
				}
				// what a new character starts with beside its dresses (data/newCharacter.json: items, materials)
				string start = DataPath("newCharacter.json");
				JObject given = File.Exists(start) ? JObject.Parse(File.ReadAllText(start)) : new JObject();
				var materials = new JArray();
				foreach (JObject item in (given["items"] as JArray) ?? new JArray())
				{
					items.Add(new JObject(item) { ["id"] = NewId(), ["characterId"] = characterId });
				}
				foreach (JObject material in (given["materials"] as JArray) ?? new JArray())
				{
					materials.Add(new JObject(material) { ["id"] = NewId(), ["characterId"] = characterId });
				}
				state["items"][characterId] = items;
				state["materials"][characterId] = materials;
			}
			// a material sold leaves the bag, the rest is answered
			if (packetName == "MaterialSell" && characterId != null && state["materials"][characterId] is JArray bagOfMaterials)
			{
				JObject sold = bagOfMaterials.OfType<JObject>().FirstOrDefault(o => (string)o["materialId"] == (string)request["materialId"]);
				if (sold != null)
				{
					sold["cnt"] = Math.Max(0, (int)sold["cnt"] - (int)request["cnt"]);
					data["material"] = sold.DeepClone();
				}
			}
			// the messages pushed from a sender are read once; a blocked user is listed until unblocked, a followed one until unfollowed
			if (packetName == "MessengerGetMsg" && state["msgs"][(string)request["friendId"]] is JArray unread)
			{
				data["msgs"] = unread;
				((JObject)state["msgs"]).Remove((string)request["friendId"]);
			}
			if (packetName == "MessengerGetMsg" || packetName == "TutorialRouletteGet")
			{
				ledger.Deliver(data);
			}
			if (packetName == "MessengerBlockUser")
			{
				((JArray)state["blocked"]).Add(new JObject { ["id"] = request["accountId"] });
			}
			if (packetName == "MessengerUnblockUser")
			{
				Unlist("blocked", (string)request["accountId"]);
			}
			if (packetName == "FriendFollowing")
			{
				((JArray)state["followings"]).Add(new JObject { ["id"] = request["friendAccountId"] });
			}
			if (packetName == "FriendUnfollowing")
			{
				Unlist("followings", (string)request["friendAccountId"]);
			}
			if (packetName == "DressChange" && request["costumes"] != null)
			{
				foreach (JObject c in state["characters"])
				{
					if ((string)c["id"] == characterId)
					{
						c["costumes"] = request["costumes"];
					}
				}
			}
			if (characterId == null)
			{
				return;
			}
			// rewards of costumes, designs and materials go into the bag (CReward: type, param [id, cnt], item)
			foreach (JToken reward in data.SelectTokens("$..rewards[*]").Concat(data.SelectTokens("$..rewards[*][*]")).Concat(data.SelectTokens("$..newItems[*]")).ToList())
			{
				if (!(reward is JObject))
				{
					continue;
				}
				string kind = (string)reward["type"];
				JArray param = (reward["param"] as JArray) ?? new JArray();
				if ((kind != "costume" && kind != "design" && kind != "material") || param.Count == 0)
				{
					continue;
				}
				string list = kind == "material" ? "materials" : "items";
				string key = kind == "material" ? "materialId" : "itemId";
				var bag = (JArray)(state[list][characterId] ?? (state[list][characterId] = new JArray()));
				JObject have = bag.OfType<JObject>().FirstOrDefault(o => (string)o[key] == (string)param[0]);
				if (have != null)
				{
					// one more of what is held (a costume's design, cnt 0, becomes the costume; a design adds none)
					have["cnt"] = (int)have["cnt"] + (kind == "design" ? 0 : param.Count > 1 ? (int)param[1] : 1);
				}
				else
				{
					bag.Add(reward["item"] is JObject item ? item.DeepClone() : new JObject { ["id"] = NewId(), ["characterId"] = characterId, [key] = param[0], ["cnt"] = param.Count > 1 ? (int)param[1] : 1 });
				}
			}
		}

		// the player of that id off a kept list of players ([{id}])
		private void Unlist(string list, string id)
		{
			((JArray)state[list]).Where(f => (string)f["id"] == id).ToList().ForEach(f => f.Remove());
		}

		// Fills "$name" (or "${name}") marks: a string that is only a mark becomes the value itself (any JSON), a mark inside text its text.
		public static JToken Fill(JToken token, IDictionary<string, JToken> values)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					// {"$case":"$name", "<value>":{...}, ...}: the entry named by the mark's value, filled
					if (token["$case"] != null)
					{
						JToken chosen = token[(string)Fill(token["$case"], values)];
						return chosen == null ? JValue.CreateNull() : Fill(chosen, values);
					}
					var o = new JObject();
					foreach (JProperty p in ((JObject)token).Properties())
					{
						o[FillText(p.Name, values)] = Fill(p.Value, values);
					}
					return o;
				case JTokenType.Array:
					var a = new JArray();
					foreach (JToken t in (JArray)token)
					{
						// {"$each":"$list", ...}: the rest of the object once for each element of the list, the element as $it
						if (t is JObject each && each["$each"] != null)
						{
							var item = (JObject)each.DeepClone();
							item.Remove("$each");
							foreach (JToken it in (Fill(each["$each"], values) as JArray) ?? new JArray())
							{
								var inner = new Dictionary<string, JToken>(values) { ["it"] = it };
								a.Add(Fill(item, inner));
							}
							continue;
						}
						a.Add(Fill(t, values));
					}
					return a;
				case JTokenType.String:
					string s = (string)token;
					Match whole = Mark.Match(s);
					if (whole.Success && whole.Length == s.Length)
					{
						JToken value;
						return values.TryGetValue(MarkName(whole), out value) && value != null ? value.DeepClone() : JValue.CreateNull();
					}
					return new JValue(FillText(s, values));
				default:
					return token.DeepClone();
			}
		}

		private static string MarkName(Match m)
		{
			return m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
		}

		public static string FillText(string text, IDictionary<string, JToken> values)
		{
			return Mark.Replace(text, m =>
			{
				JToken value;
				if (!values.TryGetValue(MarkName(m), out value) || value == null)
				{
					return m.Value;
				}
				return value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None);
			});
		}

		// DefinitionGet: every table asked for as new, or whose cached crc differs from the server's
		private JObject DefinitionChanges(JObject request)
		{
			var wanted = new HashSet<string>(((request["n"] as JArray) ?? new JArray()).Select(t => (string)t));
			var have = (request["u"] as JObject) ?? new JObject();
			var changes = new JObject();
			foreach (string file in Directory.GetFiles(DataPath("definitions"), "*.json").OrderBy(f => f, StringComparer.Ordinal))
			{
				string name = Path.GetFileNameWithoutExtension(file);
				string json = Definition(name).ToString(Formatting.None);
				byte[] bytes = Encoding.UTF8.GetBytes(json);
				int crc = (int)Crc32(bytes);
				if (wanted.Contains(name) || (have[name] != null && (int)have[name] != crc))
				{
					changes[name] = new JObject { ["crc"] = crc, ["data"] = Convert.ToBase64String(Gzip(bytes)) };
				}
			}
			return new JObject { ["changes"] = changes };
		}

		private static byte[] Gzip(byte[] bytes)
		{
			var output = new MemoryStream();
			using (var gzip = new GZipStream(output, CompressionLevel.Optimal, true))
			{
				gzip.Write(bytes, 0, bytes.Length);
			}
			return output.ToArray();
		}

		// CRC-32 (zlib)
		public static uint Crc32(byte[] bytes)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in bytes)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
				}
			}
			return ~crc;
		}

		// a file of data/{folder}, none outside it or missing
		private byte[] DataFile(string folder, string name)
		{
			string root = DataPath(folder);
			string file = Path.GetFullPath(Path.Combine(root, name));
			if (!file.StartsWith(Path.GetFullPath(root) + Path.DirectorySeparatorChar) || !File.Exists(file))
			{
				return null;
			}
			return File.ReadAllBytes(file);
		}

		// a file of data/asset_bundle, or the manifest made from the bundles there
		private byte[] AssetBundleFile(string name)
		{
			string folder = DataPath("asset_bundle");
			byte[] found = DataFile("asset_bundle", name);
			if (found != null || name != "manifest.json")
			{
				return found;
			}
			var bundles = new JObject();
			var defaults = new JArray();
			foreach (string path in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
			{
				byte[] bytes = File.ReadAllBytes(path);
				JObject bundle = JObject.Parse(Encoding.UTF8.GetString(bytes));
				string bundleName = Path.GetFileName(path);
				bundles[bundleName] = new JObject
				{
					["crc"] = Crc32(bytes),
					["size"] = bytes.Length,
					["dependencies"] = bundle["dependencies"] ?? new JArray(),
					["assets"] = new JArray(((JObject)bundle["assets"]).Properties().Select(p => p.Name)),
				};
				defaults.Add(bundleName);
			}
			return Encoding.UTF8.GetBytes(new JObject { ["defaultBundles"] = defaults, ["bundles"] = bundles }.ToString(Formatting.None));
		}

		// the contest definition of the selected character's gender (the room's size and timings)
		internal JObject ContestDefinition()
		{
			string file = DataPath("definitions", "contestDefinition_" + ((string)state["gender"] ?? "w") + ".json");
			return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
		}

		// the detail of a gender's contest schedule in force, for this hour (as CContestDefinition.GetCurrentAppliedContestInfo picks it)
		internal JToken ContestInForce(string gender)
		{
			DateTime now = UtcNow;
			JToken schedule = Definition("contestDefinition_" + gender)["schedules"].Last(s => (DateTime)s["dateFrom"] <= now && now < (DateTime)s["dateTo"]);
			return schedule["details"][now.Hour % schedule["details"].Count()];
		}

		// for the TCP link: a rule of the ledger applied to the kept state, then saved (a Refusal leaves it unsaved)
		internal JToken Keep(Func<Ledger, JToken> rule)
		{
			lock (stateLock)
			{
				JToken result = rule(ledger);
				Save();
				return result;
			}
		}

		// for the TCP link: the template data/tcp/{name}.json filled with the given values and the state
		internal JToken TcpTemplate(string name, JObject values)
		{
			string file = DataPath("tcp", name + ".json");
			if (!File.Exists(file))
			{
				return null;
			}
			lock (stateLock)
			{
				return Fill(JToken.Parse(File.ReadAllText(file)), Values(values));
			}
		}
	}
}
