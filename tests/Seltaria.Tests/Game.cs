using System;
using System.Diagnostics;
using System.IO;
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
			if (server == null)
			{
				httpPort = Host.Program.FreePort();
				server = GameServer.Server.Start(httpPort, Host.Program.FreePort());
			}
			EngineLoop.Reset();
			string data = dataFolder ?? Path.Combine(Path.GetTempPath(), "SeltariaTests", Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("SELTARIA_DATA", data);
			EngineLoop.resourcesPath = Host.Program.ResourcesFor(httpPort);
			GameData.instance.Clear();
			ForgetAssetBundles();
		}

		// a new run of the app holds no asset bundle in memory (ABManager's statics as at start; the disk cache is read again)
		static void ForgetAssetBundles()
		{
			foreach (FieldInfo field in typeof(ABManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
			{
				object value = field.GetValue(null);
				MethodInfo clear = value == null ? null : value.GetType().GetMethod("Clear", Type.EmptyTypes);
				if (field.IsInitOnly && clear != null)
					clear.Invoke(value, null);
			}
			typeof(ABManager).GetField("cachedCrcs", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		}

		// Reset, then the Main scene as Unity starts it
		public static void Start(string dataFolder = null)
		{
			Reset(dataFolder);
			Host.Program.StartMainScene();
		}

		// runs frames until done() holds; false when it did not within the time
		public static bool RunUntil(Func<bool> done, float seconds = 30f)
		{
			Stopwatch clock = Stopwatch.StartNew();
			double last = 0;
			while (!done())
			{
				if (clock.Elapsed.TotalSeconds > seconds)
					return false;
				Thread.Sleep(5);
				double now = clock.Elapsed.TotalSeconds;
				EngineLoop.Frame((float)(now - last));
				last = now;
			}
			return true;
		}

		public static T Top<T>() where T : PanelContext
		{
			return UI.instance == null ? null : UI.GetTopPanelContext() as T;
		}

		public static string apiUrl
		{
			get { return "http://127.0.0.1:" + httpPort + "/api"; }
		}
	}
}
