/*
 * Keeps one line-delimited JSON link to a game server and matches replies to requests.
 * InitConnector closes any earlier Connection, stores the login identity and starts a new one,
 * whose background thread connects to the first reachable host:port and reads lines. Results from
 * that thread reach the rest through EngineLoop.Post, and each posted step checks that its
 * Connection is still conn and not closed. Send numbers each request and keeps its handler until
 * Reply answers it, from a matching reply or with NetworkError. When the link drops, pending
 * handlers fail and, while the session is logged in, the Connection retries after RETRY_MS.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;

// The real-time link: one JSON object per line.
// client -> server: {"name":"CSelfIdentify","seq":N,"data":{...}}
// server -> client reply: {"name":"CSelfIdentify","seq":N,"errorCode":0,"errorMessage":null,"data":{...}}
// server -> client push: {"name":"SPing","data":{...}} (no seq)
public static class TcpServer
{
	private const int RETRY_MS = 2000;
	/// <summary>
	/// Time allowed for each host:port in Open before it moves to the next candidate.
	/// </summary>
	private const int CONNECT_TIMEOUT_MS = 5000;

	public static Packet.TcpServerInfo tcpServerInfo;
	public static ConnectionInfo connInfo;
	public static Connection conn;

	private static string accountId;
	private static string characterId;
	private static string sessionId;
	private static Action onConnected;
	/// <summary>
	/// Passed as the previous link to the next CSelfIdentify; Disconnect clears it, so the next
	/// login identifies without one.
	/// </summary>
	private static ConnectionInfo lastConnectedInfo;
	/// <summary>
	/// Disconnect does not reset this, so seq numbers stay unique across connections; the first one
	/// is 1.
	/// </summary>
	private static int lastSeq;
	private static readonly Dictionary<int, Action<ErrorCode, string, string>> replyHandlers = new Dictionary<int, Action<ErrorCode, string, string>>();

	public static void InitConnector(Packet.TcpServerInfo info, string accountId, string characterId, string sessionId, Action onConnected = null)
	{
		// The old Connection's posted work is ignored from now on, because it is closed and no
		// longer conn.
		if (conn != null)
		{
			conn.Close();
		}

		tcpServerInfo = info;
		connInfo = new ConnectionInfo { serverKey = info.serverKey };
		TcpServer.accountId = accountId;
		TcpServer.characterId = characterId;
		TcpServer.sessionId = sessionId;
		TcpServer.onConnected = onConnected;

		conn = new Connection(info.hostAndPorts);
		conn.Start(0);
	}

	public static void Disconnect()
	{
		if (conn != null)
		{
			conn.Close();
		}
		conn = null;
		tcpServerInfo = null;
		connInfo = null;
		lastConnectedInfo = null;
		onConnected = null;
		replyHandlers.Clear();
	}

	// Writes a client packet; returns its seq. onReply (main thread) gets the reply matched by seq.
	internal static int Send(object packet, Action<ErrorCode, string, string> onReply)
	{
		// The handler is stored before writing, so the reply that Dispatch matches by seq can find
		// it.
		int seq = ++lastSeq;
		if (onReply != null)
		{
			replyHandlers[seq] = onReply;
		}

		var message = new OutMessage { name = packet.GetType().Name, seq = seq, data = packet };
		if (conn != null && !conn.IsDiconnected())
		{
			conn.Write(JsonMapper.Serialize(message));
		}
		else
		{
			// With no open link the failure still arrives through the loop, rather than running
			// onReply inside Send.
			EngineLoop.Post(() => Reply(seq, ErrorCode.NetworkError, "disconnected", "{}"));
		}
		return seq;
	}

	internal static void CancelReply(int seq)
	{
		replyHandlers.Remove(seq);
	}

	// Answers the request of that seq once: with the server's reply, or with NetworkError when the link cannot answer it
	// (not sent, or its reply lost with the link).
	private static void Reply(int seq, ErrorCode errorCode, string errorMessage, string data)
	{
		Action<ErrorCode, string, string> onReply;
		// Removing the handler before the call answers each seq at most once; a late reply after
		// NetworkError or CancelReply finds nothing and is ignored.
		if (replyHandlers.TryGetValue(seq, out onReply))
		{
			replyHandlers.Remove(seq);
			onReply(errorCode, errorMessage, data);
		}
	}

	private static void OnOpened(string hostAndPort)
	{
		connInfo.hostAndPort = hostAndPort;
		ConnectionInfo previous = lastConnectedInfo;
		lastConnectedInfo = connInfo;

		// onConnected is taken and cleared, so it runs once per InitConnector on the first
		// identify answer, whatever its error code; reconnects identify again without it.
		new Tcp.CSelfIdentify(previous, accountId, characterId, sessionId).Send(r =>
		{
			Action then = onConnected;
			onConnected = null;
			then.CallIfNotNull();
		});
	}

	private static void Dispatch(string line)
	{
		InMessage message = JsonMapper.Deserialize<InMessage>(line);
		// A missing or JSON-null payload becomes "{}", so handlers and packet deserialization
		// always get an object text.
		string data = (message.data == null || message.data.Type == JTokenType.Null) ? "{}" : message.data.ToString(Newtonsoft.Json.Formatting.None);

		if (message.seq != null)
		{
			Reply(message.seq.Value, message.errorCode, message.errorMessage, data);
			return;
		}

		// A push is resolved by name: "SPing" becomes type Tcp.SPing, which must derive from
		// Tcp.ServerPacket.
		Type type = typeof(Tcp.ServerPacket).Assembly.GetType("Tcp." + message.name);
		if (type == null || !type.IsSubclassOf(typeof(Tcp.ServerPacket)))
		{
			Debug.LogWarning("TcpServer: unknown push " + message.name);
			return;
		}
		var packet = (Tcp.ServerPacket)JsonMapper.Deserialize(data, type);
		packet.OnReceive();
	}

	private class OutMessage
	{
		public string name;
		public int seq;
		public object data;
	}

	private class InMessage
	{
		public string name;
		public int? seq;
		public ErrorCode errorCode;
		public string errorMessage;
		public JToken data;
	}

	// One socket to the assigned server; reconnects while logged in until closed.
	public class Connection
	{
		private readonly List<string> hostAndPorts;
		private readonly object writeLock = new object();
		private TcpClient client;
		private NetworkStream stream;
		/// <summary>
		/// Shared by the reader thread and the loop; closed only ever turns true and stops
		/// reconnects.
		/// </summary>
		private volatile bool connected;
		private volatile bool closed;

		public Connection(List<string> hostAndPorts)
		{
			this.hostAndPorts = hostAndPorts;
		}

		public bool IsDiconnected()
		{
			return !connected;
		}

		public void Start(int delayMs)
		{
			var thread = new Thread(() => Run(delayMs));
			thread.IsBackground = true;
			thread.Start();
		}

		public void Close()
		{
			closed = true;
			connected = false;
			// Taking writeLock orders this with Open, which checks closed under the same lock and
			// discards a socket connected after Close.
			lock (writeLock)
			{
				if (client != null)
				{
					client.Close();
				}
			}
		}

		public void Write(string line)
		{
			if (!connected)
			{
				return;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
			lock (writeLock)
			{
				try
				{
					stream.Write(bytes, 0, bytes.Length);
				}
				catch (Exception e)
				{
					Debug.LogWarning("TcpServer: write failed: " + e.Message);
					// Closing the socket makes the reader fail, so the drop is handled by
					// OnDropped.
					client.Close();
				}
			}
		}

		private void Run(int delayMs)
		{
			Thread.Sleep(delayMs);
			try
			{
				string hostAndPort = Open();
				if (hostAndPort != null)
				{
					// connected is set only here, on the loop, so Write drops lines until the link
					// is accepted as current.
					EngineLoop.Post(() =>
					{
						if (conn != this || closed)
						{
							return;
						}
						connected = true;
						OnOpened(hostAndPort);
					});

					var reader = new StreamReader(stream, new UTF8Encoding(false));
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						// The loop variable is reused across iterations, so each posted lambda
						// needs its own copy.
						string received = line;
						EngineLoop.Post(() =>
						{
							if (conn == this && !closed && received.Length > 0)
							{
								Dispatch(received);
							}
						});
					}
				}
			}
			catch (Exception e)
			{
				if (!closed)
				{
					Debug.LogWarning("TcpServer: connection lost: " + e.Message);
				}
			}
			// Reached on every exit: no host reachable, end of stream, or an exception.
			EngineLoop.Post(OnDropped);
		}

		// Connects to the first reachable host:port; returns it, or null.
		private string Open()
		{
			foreach (string hostAndPort in hostAndPorts)
			{
				// The last colon splits off the port: "h:7000" gives host "h", port 7000; no colon
				// makes Substring throw, which is logged and skipped.
				int colon = hostAndPort.LastIndexOf(':');
				var candidate = new TcpClient();
				try
				{
					if (candidate.ConnectAsync(hostAndPort.Substring(0, colon), int.Parse(hostAndPort.Substring(colon + 1))).Wait(CONNECT_TIMEOUT_MS))
					{
						lock (writeLock)
						{
							if (closed)
							{
								candidate.Close();
								return null;
							}
							client = candidate;
							stream = candidate.GetStream();
						}
						return hostAndPort;
					}
				}
				catch (Exception e)
				{
					Debug.LogWarning("TcpServer: cannot connect to " + hostAndPort + ": " + e.Message);
				}
				candidate.Close();
			}
			return null;
		}

		private void OnDropped()
		{
			connected = false;
			lock (writeLock)
			{
				if (client != null)
				{
					client.Close();
				}
			}
			if (conn == this)
			{
				// Keys are copied because Reply removes entries; only the current connection fails
				// them, since a newer one owns later requests.
				foreach (int seq in new List<int>(replyHandlers.Keys))
				{
					Reply(seq, ErrorCode.NetworkError, "disconnected", "{}");
				}
			}
			if (conn == this && !closed && MonoSingleton<Session>.instance.isLoggedIn)
			{
				Start(RETRY_MS);
			}
		}
	}
}
