// A stand-in for the game server's real-time TCP link: pings, game-room replies, a contest room played against bots; pushes (the family's from the Ledger).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	// The real-time link: one JSON object per line.
	// client: {"name":"C…","seq":N,"data":{…}}; reply: {"name":"C…","seq":N,"errorCode":0,"errorMessage":null,"data":{…}};
	// push: {"name":"S…","data":{…}}. Reply and push data come from data/tcp/{name}.json.
	internal sealed class TcpLink
	{
		private const int PING_MS = 3000;

		// the client packets that get a reply
		private static readonly HashSet<string> Answered = new HashSet<string>
		{
			"CSelfIdentify", "CChangeServer", "CGameRoomJoin", "CGameRoomLeave", "CGameRoomLoadDone", "CGameRoomResume",
		};

		private readonly Server server;
		private readonly TcpListener listener;
		private readonly List<Client> clients = new List<Client>();
		private readonly Dictionary<string, int> received = new Dictionary<string, int>();
		private volatile bool stopped;

		public TcpLink(Server server, int port)
		{
			this.server = server;
			listener = new TcpListener(IPAddress.Loopback, port);
		}

		public void Start()
		{
			listener.Start();
			new Thread(Accept) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			stopped = true;
			listener.Stop();
			lock (clients)
			{
				foreach (Client client in clients)
				{
					client.Close();
				}
				clients.Clear();
			}
		}

		// for tests: how many client packets of this name arrived
		public int Received(string name)
		{
			lock (received)
			{
				int count;
				received.TryGetValue(name, out count);
				return count;
			}
		}

		// for tests: pushes {"name":name,"data":data} to every connected client
		public void PushAll(string name, JObject data)
		{
			lock (clients)
			{
				foreach (Client client in clients)
				{
					client.Write(new JObject { ["name"] = name, ["data"] = data });
				}
			}
		}

		// for tests: closes every client's socket, as a lost link would
		public void DropAll()
		{
			lock (clients)
			{
				foreach (Client client in clients)
				{
					client.Close();
				}
			}
		}

		private void Accept()
		{
			while (!stopped)
			{
				TcpClient socket;
				try
				{
					socket = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				var client = new Client(this, socket);
				lock (clients)
				{
					clients.Add(client);
				}
				new Thread(client.Run) { IsBackground = true }.Start();
			}
		}

		private sealed class Client
		{
			private readonly TcpLink link;
			private readonly TcpClient socket;
			private readonly Stream stream;
			private readonly object writeLock = new object();
			private Timer ping;
			private ContestRoom room;

			public Client(TcpLink link, TcpClient socket)
			{
				this.link = link;
				this.socket = socket;
				stream = socket.GetStream();
			}

			public void Close()
			{
				ping?.Dispose();
				room?.Close();
				socket.Close();
			}

			public void Run()
			{
				ping = new Timer(_ => Push("SPing", new JObject()), null, PING_MS, PING_MS);
				try
				{
					var reader = new StreamReader(stream, new UTF8Encoding(false));
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						if (line.Trim().Length > 0)
						{
							Receive(JObject.Parse(line));
						}
					}
				}
				catch (Exception)
				{
					// the client went away
				}
				Close();
				lock (link.clients)
				{
					link.clients.Remove(this);
				}
			}

			private void Receive(JObject message)
			{
				string name = (string)message["name"];
				lock (link.received)
				{
					int count;
					link.received.TryGetValue(name, out count);
					link.received[name] = count + 1;
				}
				JObject data = (message["data"] as JObject) ?? new JObject();
				var values = (JObject)data.DeepClone();
				Refusal refusal = null;
				switch (name)
				{
					case "CGameRoomJoin":
						JToken joined;
						try
						{
							joined = link.server.Keep(ledger => ledger.ContestJoin());
						}
						catch (Refusal refused)
						{
							refusal = refused;
							break;
						}
						room?.Close();
						values["energy"] = joined["energy"];
						values["contestInfo"] = joined["contestInfo"];
						room = new ContestRoom(this, data, (int)joined["maxRank"]);
						room.AddValues(values);
						break;
					case "CGameRoomLeave":
						room?.Close();
						room = null;
						break;
					case "CGameRoomResume":
						room?.AddValues(values);
						break;
					case "CContestDecisionMaking":
						room?.Vote((int?)data["select"] ?? 0);
						break;
				}
				if (Answered.Contains(name))
				{
					var reply = new JObject
					{
						["name"] = name,
						["seq"] = message["seq"],
						["errorCode"] = refusal?.errorCode ?? 0,
						["errorMessage"] = refusal?.Message,
						["data"] = refusal != null ? null : link.server.TcpTemplate(name, values) ?? new JObject(),
					};
					Write(reply);
				}
				if (name == "CGameRoomLoadDone")
				{
					room?.LoadDone();
				}
			}

			public void Push(string name, JObject values)
			{
				Write(new JObject { ["name"] = name, ["data"] = link.server.TcpTemplate(name, values) ?? new JObject() });
			}

			public void Write(JObject message)
			{
				byte[] bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None) + "\n");
				lock (writeLock)
				{
					try
					{
						stream.Write(bytes, 0, bytes.Length);
					}
					catch (Exception)
					{
						socket.Close();
					}
				}
			}

			public Server Server
			{
				get { return link.server; }
			}
		}

		// A contest room for the player, the one real entrant: it waits roomWaitingSecs from its creation (and for the player's
		// first CGameRoomLoadDone), fills the seats up to finalUserCnt with bots dressed from the costume definition, then plays
		// a knockout: the first two of the queue meet, the winner goes to its end. Each CGameRoomLoadDone moves it on: first
		// round info, next round, decision making (finalElectionDecisionMakingSecs), result, and after the last round the end.
		private sealed class ContestRoom
		{
			private enum Phase { Waiting, Loading, FirstRoundInfo, Walking, Deciding, Result, Ended }

			private readonly Client client;
			private readonly JObject definition;
			private readonly JArray players = new JArray();
			private readonly JObject gameRoom;
			private readonly List<string> queue = new List<string>();
			private readonly List<string> losers = new List<string>();
			private Phase phase = Phase.Waiting;
			private bool waitingOver;
			private bool waitingLoaded;
			private string left;
			private string right;
			private int? vote;
			private Timer timer;

			public ContestRoom(Client client, JObject join, int prevMaxRank)
			{
				this.client = client;
				definition = client.Server.ContestDefinition();
				var values = new JObject
				{
					["costumes"] = join["costumes"],
					["tasteCatch"] = join["detailInfo"]?["tasteCatch"],
					["prevMaxRank"] = prevMaxRank,
				};
				players.Add(client.Server.TcpTemplate("member_me", values));
				values["players"] = players;
				// each gender's contest in force, the player's the one joined
				var detailInfos = new JObject { ["w"] = client.Server.ContestInForce("w"), ["m"] = client.Server.ContestInForce("m") };
				detailInfos[(string)players[0]["gender"]] = join["detailInfo"];
				values["detailInfos"] = detailInfos;
				values["totalRound"] = (int)definition["finalUserCnt"] - 1;
				gameRoom = (JObject)client.Server.TcpTemplate("gameRoom", values);
				timer = new Timer(_ => Start(true, false), null, (int)definition["roomWaitingSecs"] * 1000, Timeout.Infinite);
			}

			public void AddValues(JObject values)
			{
				values["gameRoom"] = gameRoom;
				values["currentMatchPlayer"] = left == null ? null : new JArray(left, right);
				values["nextSyncDtm"] = Dtm(Server.UtcNow.AddSeconds((int)definition["finalElectionDecisionMakingSecs"]));
			}

			private static string Dtm(DateTime time)
			{
				return time.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
			}

			public void LoadDone()
			{
				lock (this)
				{
					switch (phase)
					{
						case Phase.Waiting:
							Start(false, true);
							break;
						case Phase.Loading:
							phase = Phase.FirstRoundInfo;
							gameRoom["contestState"] = "AvatarLoadingDone";
							client.Push("SGameRoomShowFirstRoundInfo", new JObject());
							break;
						case Phase.FirstRoundInfo:
						case Phase.Result:
							if (queue.Count == 1)
							{
								EndStage();
							}
							else
							{
								NextRound();
							}
							break;
						case Phase.Walking:
							phase = Phase.Deciding;
							gameRoom["contestState"] = "IngameDecisionMaking";
							int secs = (int)definition["finalElectionDecisionMakingSecs"];
							client.Push("SContestStartDecisionMaking", new JObject { ["endDtm"] = Dtm(Server.UtcNow.AddSeconds(secs)) });
							timer = new Timer(_ => Decide(), null, secs * 1000, Timeout.Infinite);
							break;
					}
				}
			}

			// once the waiting time is over and the player's room is up: the bots take the free seats and the avatars load
			private void Start(bool over, bool loaded)
			{
				lock (this)
				{
					waitingOver |= over;
					waitingLoaded |= loaded;
					if (phase != Phase.Waiting || !waitingOver || !waitingLoaded)
					{
						return;
					}
					phase = Phase.Loading;
					JObject me = (JObject)players[0];
					string gender = (string)me["gender"];
					JArray names = (JArray)Definition("contestST")["AINames"][gender];
					for (int i = players.Count; i < (int)definition["finalUserCnt"]; i++)
					{
						players.Add(client.Server.TcpTemplate("member_bot", new JObject
						{
							["index"] = i,
							["name"] = names[i % names.Count],
							["choice"] = i % 2,
							["costumes"] = Dress(me["costumesInGame"] as JArray ?? new JArray(), gender, i),
							["tasteCatch"] = me["tcKey"],
						}));
					}
					JObject taste = (JObject)Definition("tasteCatchDefinition_" + gender)["tasteCatchs"][(string)me["tcKey"]];
					foreach (JObject player in players)
					{
						player["finalScore"] = Score(player["costumesInGame"] as JArray ?? new JArray(), taste);
						queue.Add((string)player["ownerId"]);
					}
					gameRoom["players"] = players.DeepClone();
					gameRoom["state"] = "Loading";
					gameRoom["contestState"] = "AvatarLoading";
					gameRoom["panelState"] = "FinalElection";
					client.Push("SGameRoomStartLoading", new JObject { ["gameRoom"] = gameRoom });
				}
			}

			private JObject Definition(string name)
			{
				return JObject.Parse(File.ReadAllText(Path.Combine(client.Server.dataDir, "definitions", name + ".json")));
			}

			// a bot's dress: for each of the player's costumes, one of the same type and gender from the costume definition, in turn by
			// the bot's index (the first bot, the player's first rival, wears the first ones: a starter's outfit)
			private JArray Dress(JArray costumes, string gender, int index)
			{
				JObject all = (JObject)Definition("costumeDefinition")["costumes"];
				var dress = new JArray();
				foreach (JObject costume in costumes.OfType<JObject>())
				{
					JToken worn = all[(string)costume["di"] ?? ""];
					List<JProperty> same = all.Properties().Where(p => worn != null && (string)p.Value["type"] == (string)worn["type"] && (string)p.Value["gender"] == gender).ToList();
					dress.Add(same.Count == 0 ? costume.DeepClone() : new JObject { ["type"] = costume["type"], ["di"] = same[(index - 1) % same.Count].Name });
				}
				return dress;
			}

			// the contest score: the costumes' stats the taste catch counts, times the definition's scoreStat
			private float Score(JArray costumes, JObject taste)
			{
				JObject all = (JObject)Definition("costumeDefinition")["costumes"];
				var counted = new HashSet<string>((taste?["statScore"] ?? new JArray()).Select(s => (string)s));
				float sum = costumes.Select(c => all[(string)c["di"] ?? ""]).Where(c => c != null)
					.SelectMany(c => c["stats"] ?? new JArray()).Where(s => counted.Contains((string)s["stat"])).Sum(s => (float)s["val"]);
				return sum * ((float?)definition["scoreStat"] ?? 1);
			}

			private void NextRound()
			{
				phase = Phase.Walking;
				left = queue[0];
				right = queue[1];
				vote = null;
				gameRoom["currentRound"] = (int)gameRoom["currentRound"] + 1;
				gameRoom["contestState"] = "IngameAvatarCutScene";
				client.Push("SContestNextRound", new JObject { ["npcChoiceMap"] = BotChoices() });
			}

			// the bots' votes: the two on stage vote for themselves, the others for the higher score (a tie for the left)
			private JObject BotChoices()
			{
				var choices = new JObject();
				float leftScore = Score(left);
				float rightScore = Score(right);
				foreach (JObject player in players.Where(p => (bool)p["isBot"]))
				{
					string id = (string)player["ownerId"];
					choices[id] = id == left ? 0 : id == right ? 1 : leftScore >= rightScore ? 0 : 1;
				}
				return choices;
			}

			private float Score(string id)
			{
				return (float)players.First(p => (string)p["ownerId"] == id)["finalScore"];
			}

			// CContestDecisionMaking: the player's vote, counted at the end of the decision time (the last one given)
			public void Vote(int select)
			{
				lock (this)
				{
					if (phase == Phase.Deciding)
					{
						vote = select;
					}
				}
			}

			// the end of the decision time: the side with more votes wins (a tie goes right, as the client reads it)
			private void Decide()
			{
				lock (this)
				{
					if (phase != Phase.Deciding)
					{
						return;
					}
					phase = Phase.Result;
					gameRoom["contestState"] = "IngameDecisionMakingResult";
					JObject choices = BotChoices();
					if (vote != null)
					{
						choices[(string)players[0]["ownerId"]] = vote.Value;
					}
					int leftVotes = choices.Properties().Count(p => (int)p.Value == 0);
					string winner = leftVotes > choices.Count - leftVotes ? left : right;
					queue.RemoveRange(0, 2);
					queue.Add(winner);
					losers.Add(winner == left ? right : left);
					var next = queue.Count > 1 ? new JArray(queue[0], queue[1]) : new JArray(winner, losers.Last());
					client.Push("SContestDecisionMakingResult", new JObject { ["choiceMap"] = choices, ["nextPlayerIds"] = next });
				}
			}

			// the order: the last winner, then the losers from the last round back; the ranks as the game gives them
			// (1, 2, 3 for the semi-finals, 5 below), each player's best one with the player's earlier ones of this contest hour
			private void EndStage()
			{
				phase = Phase.Ended;
				gameRoom["contestState"] = "EndStage";
				var order = new List<string> { queue[0] };
				order.AddRange(Enumerable.Reverse(losers));
				var maxRanks = new JObject();
				for (int i = 0; i < order.Count; i++)
				{
					int rank = Rank(i);
					int prev = (int)players.First(p => (string)p["ownerId"] == order[i])["prevMaxRank"];
					maxRanks[order[i]] = prev > 0 ? Math.Min(prev, rank) : rank;
				}
				// the player's rank of this stage kept, and its reward given
				int myRank = Rank(order.IndexOf((string)players[0]["ownerId"]));
				client.Server.Keep(ledger => ledger.ContestEnd((string)gameRoom["detailInfos"][(string)players[0]["gender"]]["ingameRew"], myRank));
				client.Push("SContestEndStage", new JObject { ["resultRankList"] = new JArray(order), ["maxRanks"] = maxRanks });
			}

			// the rank of the place-th (from 0) of the order
			private static int Rank(int place)
			{
				return place < 2 ? place + 1 : place < 4 ? 3 : 5;
			}

			public void Close()
			{
				lock (this)
				{
					timer?.Dispose();
					phase = Phase.Ended;
				}
			}
		}
	}
}
