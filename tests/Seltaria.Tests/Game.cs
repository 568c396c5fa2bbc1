using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seltaria.Tests
{
	// Runs the game as the host does: the stand-in server on free loopback ports (one for the whole run),
	// a fresh player data folder, the engine reset, frames in real time.
	public static class Game
	{
		public static GameServer.Server server;

		public static int httpPort;

		// a clean engine and player folder (or the given one: the app run again on it), pointed at the stand-in server
		public static void Reset(string dataFolder = null)
		{
			// The server is started once per run on two free ports, HTTP and TCP. Later resets
			// keep it and only clear the game's side.
			if (server == null)
			{
				httpPort = Host.Program.FreePort();
				server = GameServer.Server.Start(httpPort, Host.Program.FreePort());
			}
			// The link is dropped before the engine reset, so no old connection delivers into the
			// fresh state.
			TcpServer.Disconnect();
			EngineLoop.Reset();
			// Any clock shift a test made with ClockAt is undone here.
			GameServer.Server.ahead = TimeSpan.Zero;
			// A new folder per reset (a GUID name) means no save of an earlier test is read.
			// Passing a folder instead replays a second app start on the same saves.
			string data = dataFolder ?? Path.Combine(Path.GetTempPath(), "SeltariaTests", Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("SELTARIA_DATA", data);
			EngineLoop.resourcesPath = Host.Program.ResourcesFor(httpPort);
			GameData.instance.Clear();
			ForgetAssetBundles();
			// a new run of the app has a new SDK: no answer of the last run's native library is still queued
			typeof(Seltaria.SeltariaSDK).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		}

		// the stand-in server stopped and started again on its ports, its state kept in that file between runs (as the host
		// keeps gameserver.json); the game logs in again to go on
		public static void RestartServer(string stateFile)
		{
			if (server == null)
				Reset();
			// The same TCP port is reused, so the game's next connection finds the new server
			// where the old one was.
			int tcpPort = server.tcpPort;
			server.Dispose();
			server = GameServer.Server.Start(httpPort, tcpPort, null, stateFile);
		}

		// a new run of the app holds no asset bundle in memory (ABManager's statics as at start; the disk cache is read again)
		static void ForgetAssetBundles()
		{
			// Only readonly statics with a parameterless Clear are emptied, since those cannot be
			// reassigned. Other statics are left as they are.
			foreach (FieldInfo field in typeof(ABManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
			{
				object value = field.GetValue(null);
				MethodInfo clear = value == null ? null : value.GetType().GetMethod("Clear", Type.EmptyTypes);
				if (field.IsInitOnly && clear != null)
					clear.Invoke(value, null);
			}
			// Nulled rather than cleared, so the CRCs are read from the disk cache again, as at
			// app start.
			typeof(ABManager).GetField("cachedCrcs", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		}

		// Reset, then the Main scene as Unity starts it
		public static void Start(string dataFolder = null)
		{
			Reset(dataFolder);
			Host.Program.StartMainScene();
		}

		// the Main scene started, then every definition table asked from the stand-in server as LoginPanel does
		public static void LoadDefinitions()
		{
			Start();
			// The config must be there before HttpServer.Init and the definition requests can use
			// it.
			Assert.True(RunUntil(() => Session.instance.GetConfig() != null, 10f), "no config");
			HttpServer.Init(Session.instance);
			Def.UpdateDefinitionDataFromServer();
			Assert.True(RunUntil(() => Def.AllDataReady() && !Def.isBusy(), 30f), "definitions not ready");
		}

		// the definitions loaded, then logged in through LoginSequence as LoginPanel.SendLogin does
		public static void LogIn()
		{
			LoadDefinitions();
			// signed in through the provider first, as the login screen's guest button does (the provider's contacts built)
			PhoneInterface.authProvider.Login(AuthProvider.LoginType.Guest, null);
			Assert.True(RunUntil(() => PhoneInterface.authProvider.Authorized(), 10f), "not signed in");
			LogInAgain();
		}

		// logged in through LoginSequence (again: the player's account as the server kept it, as at the app's next start);
		// waits for the log-in or its refusal as long as a slow machine takes, and names a refusal
		public static void LogInAgain()
		{
			bool loggedIn = false;
			string refused = null;
			// Either callback ends the wait below; the second assertion then tells a refusal apart
			// from a timeout.
			new PacketSequence.LoginSequence(r => loggedIn = true, (ec, em) => { refused = ec + " " + em; return false; });
			// No timeout is passed, so RunUntil's default 30 s applies.
			Assert.True(RunUntil(() => loggedIn || refused != null), "not logged in");
			Assert.True(loggedIn, "log-in refused: " + refused);
		}

		// logged in, a female character created (the first time) and selected with the packets CharacterCreatePanel sends:
		// the game as it stands when the main menu opens
		public static void Enter()
		{
			LogIn();
			if (GameData.MyCharacters.Count == 0)
			{
				// wearing the face and the first starter outfit
				new Packet.CharacterCreate("Alice", "w", Def.costumeDefinition.initSelectDresses.Where(id => id.StartsWith("w_") && id.EndsWith("_01")).ToList(), new System.Collections.Generic.List<CostumeInfo>()).Send();
				Assert.True(RunUntil(() => GameData.MyCharacters.Count > 0, 10f), "no character created");
			}
			bool selected = false;
			// The count is taken before sending, so a CSelfIdentify from an earlier Enter in this
			// run does not satisfy the wait.
			int identifies = server.TcpReceived("CSelfIdentify");
			new Packet.CharacterSelect(GameData.MyCharacters[0]).Send(r => selected = true);
			Assert.True(RunUntil(() => selected && server.TcpReceived("CSelfIdentify") > identifies, 10f), "no character selected or no real-time link");
		}

		// the default asset bundles loaded as LoginPanel.Process2 loads them
		public static void LoadAssetBundles()
		{
			string url = null;
			new Packet.UrlGet().Send(data => url = HttpServer.GetAssetBundleURL(data.assetBundle));
			Assert.True(RunUntil(() => url != null, 10f), "no UrlGet reply");
			ABManager.PreloadOption = ABPreloadOption.Normal;
			ABManager.SetSourceAssetBundleURL(url);
			ABLoadManifestOperation init = ABManager.Initialize();
			Assert.True(RunUntil(() => init.isDone, 10f), "no manifest");
			ABLoadDefaultAssetBundlesOperation download = ABManager.DownloadDefaultAssetBundles();
			// Unblocked so the download runs without waiting for the player's consent.
			download.isBlocked = false;
			Assert.True(RunUntil(() => download.isDone, 30f), "asset bundles not loaded");
		}

		// entered, the default asset bundles loaded as LoginPanel.Process2 loads them, then the character picked on
		// CharacterSelectPanel (its avatar made the main one): the main menu as the player first sees it
		public static MainMenuPanel MainMenu()
		{
			Enter();
			LoadAssetBundles();
			UI.Appear<CharacterSelectPanel>();
			Assert.True(RunUntil(() => Top<CharacterSelectPanel>() != null && Top<CharacterSelectPanel>().state == PanelState.Top, 20f), "no CharacterSelectPanel");
			Top<CharacterSelectPanel>().OnClickCharacterSelect(0);
			Assert.True(RunUntil(() => Top<MainMenuPanel>() != null && Top<MainMenuPanel>().state == PanelState.Top, 20f), "no MainMenuPanel");
			return Top<MainMenuPanel>();
		}

		// a character chosen and the real-time link opened through TcpServerGet, as CharacterSelect leaves the game
		public static void Connect(CCharacter character)
		{
			GameData.Character = character;
			bool identified = false;
			MonoSingleton<DisconnectionHandler>.instance.OnTcpConnectCallback = () => identified = true;
			new Packet.TcpServerGet().Send();
			Assert.True(RunUntil(() => identified, 10f), "CSelfIdentify not answered");
		}

		// the stand-in server's clock (the game's follows it at the next answer) moved on to the next hour:30 KST
		public static void ClockAt(int hour)
		{
			// KST is UTC+9, shifted by whatever the server is already ahead.
			DateTime kst = DateTime.UtcNow.Add(GameServer.Server.ahead).AddHours(9);
			DateTime at = kst.Date.AddHours(hour).AddMinutes(30);
			// Example: at 14:10 KST, ClockAt(9) targets 09:30, which has passed, so it moves to
			// tomorrow's 09:30 (19 h 20 min ahead). ClockAt(15) moves 1 h 20 min. An exact match
			// also rolls to the next day.
			GameServer.Server.ahead += (at > kst ? at : at.AddDays(1)) - kst;
		}

		// the error code the stand-in server answers a packet with (None when it is accepted)
		public static ErrorCode Refused<TSend, TReceive>(Packet.Packet<TSend, TReceive> packet) where TSend : Packet.SendDataBase where TReceive : Packet.ReceiveDataBase
		{
			// -1 is no ErrorCode the server sends, so it marks "not answered yet".
			ErrorCode code = (ErrorCode)(-1);
			packet.Send(r => code = ErrorCode.None, (ec, em) => { code = ec; return true; });
			Assert.True(RunUntil(() => code != (ErrorCode)(-1), 10), packet.GetType().Name + " not answered");
			return code;
		}

		// runs frames until done() holds; false when it did not within the time
		public static bool RunUntil(Func<bool> done, float seconds = 30f)
		{
			Stopwatch clock = Stopwatch.StartNew();
			double last = 0;
			// The condition is checked first, so one already true returns true without a frame.
			while (!done())
			{
				if (clock.Elapsed.TotalSeconds > seconds)
					return false;
				// Each frame is given the real time since the last one (about 5 ms here), so
				// timers in the game advance as on a device.
				Thread.Sleep(5);
				double now = clock.Elapsed.TotalSeconds;
				EngineLoop.Frame((float)(now - last));
				last = now;
			}
			return true;
		}

		// a panel's [SerializeField] (what the prefab wires)
		public static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
		}

		// the panel of that type once it is on top and shown
		public static T Appeared<T>(float seconds = 10f) where T : PanelContext
		{
			Assert.True(RunUntil(() => Top<T>() != null && Top<T>().state == PanelState.Top, seconds), typeof(T).Name + " not shown: " + Host.Program.Describe());
			return Top<T>();
		}

		public static T Top<T>() where T : PanelContext
		{
			// Null until the Main scene has made the UI.
			return UI.instance == null ? null : UI.GetTopPanelContext() as T;
		}

		public static string apiUrl
		{
			get { return "http://127.0.0.1:" + httpPort + "/api"; }
		}
	}
}
