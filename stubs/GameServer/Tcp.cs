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
				switch (name)
				{
					case "CGameRoomJoin":
						room?.Close();
						room = new ContestRoom(this, data);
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
						room?.Decide((int?)data["select"] ?? 0);
						break;
				}
				if (Answered.Contains(name))
				{
					var reply = new JObject
					{
						["name"] = name,
						["seq"] = message["seq"],
						["errorCode"] = 0,
						["errorMessage"] = null,
						["data"] = link.server.TcpTemplate(name, values) ?? new JObject(),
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

		// A contest room: the player and bots wearing what the player sent; a knockout of finalUserCnt players.
		// Each CGameRoomLoadDone moves it on: players + loading, first round info, next round, decision making, result or end.
		private sealed class ContestRoom
		{
			private enum Phase { Joined, Loading, FirstRoundInfo, Walking, Deciding, Result, Ended }

			private readonly Client client;
			private readonly JArray players = new JArray();
			private readonly JObject gameRoom;
			private readonly List<string> losers = new List<string>();
			private readonly int decisionSecs;
			private Phase phase = Phase.Joined;
			private int round;
			private string left;
			private string right;
			private Timer deadline;

			public ContestRoom(Client client, JObject join)
			{
				this.client = client;
				JObject definition = client.Server.ContestDefinition();
				int count = (int?)definition["finalUserCnt"] ?? 4;
				decisionSecs = (int?)definition["finalElectionDecisionMakingSecs"] ?? 5;
				for (int i = 0; i < count; i++)
				{
					var values = new JObject
					{
						["index"] = i,
						["isMe"] = i == 0,
						["costumes"] = join["costumes"],
						["tasteCatch"] = join["detailInfo"]?["tasteCatch"],
					};
					players.Add(client.Server.TcpTemplate(i == 0 ? "member_me" : "member_bot", values));
				}
				gameRoom = (JObject)client.Server.TcpTemplate("gameRoom", new JObject
				{
					["players"] = players,
					["detailInfo"] = join["detailInfo"],
					["tasteCatch"] = join["detailInfo"]?["tasteCatch"],
					["totalRound"] = count - 1,
				});
				left = Id(0);
				right = Id(1);
			}

			private string Id(int index)
			{
				return (string)players[index]["ownerId"];
			}

			public void AddValues(JObject values)
			{
				values["gameRoom"] = gameRoom;
				values["players"] = players;
				values["currentRound"] = round;
				values["currentMatchPlayer"] = new JArray(left, right);
				values["nextSyncDtm"] = DateTime.UtcNow.AddSeconds(decisionSecs).ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
			}

			public void LoadDone()
			{
				lock (this)
				{
					switch (phase)
					{
						case Phase.Joined:
							phase = Phase.Loading;
							client.Push("SGameRoomSyncPlayers", new JObject { ["players"] = players });
							client.Push("SGameRoomStartLoading", new JObject { ["gameRoom"] = gameRoom });
							break;
						case Phase.Loading:
							phase = Phase.FirstRoundInfo;
							client.Push("SGameRoomShowFirstRoundInfo", new JObject());
							break;
						case Phase.FirstRoundInfo:
						case Phase.Result:
							if (phase == Phase.Result && round >= players.Count - 1)
							{
								phase = Phase.Ended;
								var ranks = new List<string> { left };
								ranks.AddRange(Enumerable.Reverse(losers));
								var maxRanks = new JObject();
								for (int i = 0; i < ranks.Count; i++)
								{
									maxRanks[ranks[i]] = i + 1;
								}
								client.Push("SContestEndStage", new JObject { ["resultRankList"] = new JArray(ranks), ["maxRanks"] = maxRanks });
								break;
							}
							phase = Phase.Walking;
							round++;
							client.Push("SContestNextRound", new JObject { ["npcChoiceMap"] = Choices(-1) });
							break;
						case Phase.Walking:
							phase = Phase.Deciding;
							DateTime end = DateTime.UtcNow.AddSeconds(decisionSecs);
							client.Push("SContestStartDecisionMaking", new JObject { ["endDtm"] = end.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") });
							deadline = new Timer(_ => Decide(-1), null, decisionSecs * 1000, Timeout.Infinite);
							break;
					}
				}
			}

			// the bots' votes: split evenly (an odd one out does not vote), so the player's own vote decides the round
			private JObject Choices(int mine)
			{
				var choices = new JObject();
				List<string> bots = players.Where(p => (bool)p["isBot"]).Select(p => (string)p["ownerId"]).ToList();
				for (int i = 0; i < bots.Count - bots.Count % 2; i++)
				{
					choices[bots[i]] = i % 2;
				}
				if (mine >= 0)
				{
					choices[Id(0)] = mine;
				}
				return choices;
			}

			// the result of the round: the side with more votes wins (a tie goes right, as the client reads it)
			public void Decide(int select)
			{
				lock (this)
				{
					if (phase != Phase.Deciding)
					{
						return;
					}
					deadline?.Dispose();
					phase = Phase.Result;
					JObject choices = Choices(select);
					int leftVotes = choices.Properties().Count(p => (int)p.Value == 0);
					string winner = leftVotes > choices.Count - leftVotes ? left : right;
					losers.Add(winner == left ? right : left);
					left = winner;
					right = round < players.Count - 1 ? Id(round + 1) : null;
					var next = right == null ? new JArray() : new JArray(left, right);
					client.Push("SContestDecisionMakingResult", new JObject { ["choiceMap"] = choices, ["nextPlayerIds"] = next });
				}
			}

			public void Close()
			{
				deadline?.Dispose();
				phase = Phase.Ended;
			}
		}
	}
}
