// Plays Unity's part and no more: starts the stand-in game server on free loopback ports, points
// Resources/defaultInfo at it, builds the Main scene (MainScene and the UI root), runs frames, and
// reads the player's taps from standard input, one command a line:
//   panels                 the panel stack, bottom to top, and the texts the top panel shows
//   call Method [args...]  calls a method of the top panel by name (a button's handler)
//   type field text...     sets the text of an input field of the top panel (field or object name)
//   wait seconds           runs frames for that long
//   quit
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int httpPort = FreePort();
			using (GameServer.Server server = GameServer.Server.Start(httpPort, FreePort(), null, Path.Combine(Application.persistentDataPath, "gameserver.json")))
			{
				EngineLoop.resourcesPath = ResourcesFor(httpPort);
				StartMainScene();
				RunFor(3f);
				Console.WriteLine(Describe());
				string line;
				while (!EngineLoop.quitRequested && (line = Console.ReadLine()) != null)
				{
					string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
					if (words.Length == 0)
						continue;
					if (words[0] == "quit")
						break;
					try
					{
						Console.WriteLine(Run(words));
					}
					catch (Exception e)
					{
						Console.WriteLine("! " + (e.InnerException ?? e).Message);
					}
				}
			}
		}

		// a copy of the game's Resources whose defaultInfo names the server's port
		public static string ResourcesFor(int httpPort)
		{
			string source = Path.Combine(AppContext.BaseDirectory, "Resources");
			string target = Path.Combine(Path.GetTempPath(), "SeltariaHost", httpPort.ToString(), "Resources");
			foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			{
				string copy = Path.Combine(target, Path.GetRelativePath(source, file));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy, true);
			}
			File.WriteAllText(Path.Combine(target, "defaultInfo.txt"), "{\"cdnUrl\":\"http://127.0.0.1:" + httpPort + "/download/config.txt\"}");
			return target;
		}

		// the Main scene: the MainScene object and the UI root with the parts the scene wires into it
		public static void StartMainScene()
		{
			MainScene mainScene = new GameObject("Main").AddComponent<MainScene>();
			GameObject root = new GameObject("UI");
			root.SetActive(false);
			root.AddComponent<Canvas>();
			root.AddComponent<CanvasScaler>();
			UI ui = root.AddComponent<UI>();
			ui.mainScene = mainScene;
			ui.UIBackEnd = new GameObject("UIBackEnd");
			ui.UIBackEnd.transform.SetParent(root.transform, false);
			ui.BackCamera = new GameObject("BackCamera").AddComponent<Camera>();
			ui.BackCamera.transform.SetParent(new GameObject("Back").transform, false);
			ui.statusBar = Spawn<StatusBar>(root);
			ui.statusBar.gameObject.SetActive(false);
			ui.effectCanvas = Spawn<EffectCanvas>(root);
			Spawn<OverlayIconManager>(root);
			Spawn<AdminNoticeManager>(root);
			root.SetActive(true);
		}

		static T Spawn<T>(GameObject parent) where T : Component
		{
			GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/UIComponent/" + typeof(T).Name), parent.transform);
			return go.GetComponent<T>();
		}

		// runs frames in real time, so that the server's replies arrive in between
		public static void RunFor(float seconds)
		{
			Stopwatch clock = Stopwatch.StartNew();
			double last = 0;
			while (clock.Elapsed.TotalSeconds < seconds && !EngineLoop.quitRequested)
			{
				Thread.Sleep(10);
				double now = clock.Elapsed.TotalSeconds;
				EngineLoop.Frame((float)(now - last));
				last = now;
			}
		}

		public static string Run(string[] words)
		{
			PanelContext top = UI.GetTopPanelContext();
			switch (words[0])
			{
				case "panels":
					return Describe();
				case "wait":
					RunFor(float.Parse(words[1]));
					return Describe();
				case "call":
					Call(top, words[1], words.Skip(2).ToArray());
					break;
				case "type":
					FindInput(top, words[1]).text = string.Join(" ", words.Skip(2));
					break;
				default:
					return "commands: panels, call Method [args...], type field text..., wait seconds, quit";
			}
			RunFor(2f);
			return Describe();
		}

		static void Call(Component target, string name, string[] args)
		{
			MethodInfo method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.First(m => m.Name == name && m.GetParameters().Length >= args.Length && m.GetParameters().Skip(args.Length).All(p => p.IsOptional));
			ParameterInfo[] parameters = method.GetParameters();
			object[] values = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				Type type = parameters[i].ParameterType;
				values[i] = i >= args.Length ? parameters[i].DefaultValue
					: type.IsEnum ? Enum.Parse(type, args[i])
					: Convert.ChangeType(args[i], type, System.Globalization.CultureInfo.InvariantCulture);
			}
			object result = method.Invoke(target, values);
			if (result is System.Collections.IEnumerator routine)
				((MonoBehaviour)target).StartCoroutine(routine);
		}

		static InputField FindInput(Component panel, string name)
		{
			FieldInfo field = panel.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (field != null)
				return field.GetValue(panel) as InputField;
			return panel.GetComponentsInChildren<InputField>(true).First(f => f.gameObject.name == name);
		}

		// the panel stack and what the top panel shows
		public static string Describe()
		{
			List<PanelContext> stack = UI.instance == null ? new List<PanelContext>() : UI.GetAllPanelContextsInStack();
			var lines = new List<string> { "panels: " + string.Join(" > ", stack.Select(p => p.GetType().Name).Reverse()) };
			PanelContext top = stack.Count > 0 ? UI.GetTopPanelContext() : null;
			if (top != null)
			{
				foreach (Text text in top.GetComponentsInChildren<Text>())
				{
					if (!string.IsNullOrEmpty(text.text))
						lines.Add("  " + text.gameObject.name + ": " + text.text);
				}
			}
			return string.Join(Environment.NewLine, lines);
		}

		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
