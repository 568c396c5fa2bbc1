// Plays Unity's part and no more: starts the stand-in game server on free loopback ports, points
// Resources/defaultInfo at it, builds the Splash scene (SplashScene, whose load of "Main" builds the Main scene:
// MainScene and the UI root), runs frames, and reads the player's taps from standard input, one command a line:
//   panels                 the panel stack, bottom to top, the texts the top panel shows, its list rows as
//                          Type[N] (N counts the active rows of that type), the status bar when shown, the
//                          tutorial balloon and the last short notice
//   call Method [args...]  calls a method of the top panel by name (a button's handler)
//   call Type.Method [args...]     the same on the active component of that type under the top panel, else
//                          anywhere in the scene (StatusBar, TutorialManager, NotiManager, a panel's widget)
//   call Type[N].Method [args...]  the same on the N-th one (from 0), e.g. a list row as `panels` numbers it;
//                          a row's handler passes the row's own data, as a tap does
//   click Name[N]          clicks the active Button or Toggle of that object name (a prefab's name, a
//                          field's name on a blank prefab), else the first one inside the object of that name
//                          (a check box): the listeners the code added and the prefab's run, a Toggle flips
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
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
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
				StartSplashScene();
				// the splash (its CI fade and 1.7 s wait), then the Main scene's start
				RunFor(5f);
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

		// the Splash scene, Unity's first: SplashScene with its camera and CI sprites; the scene it loads, "Main", is built by StartMainScene
		public static void StartSplashScene()
		{
			SceneManager.sceneLoaded += (scene, mode) =>
			{
				if (scene.name == "Main")
					StartMainScene();
			};
			SplashScene splash = new GameObject("Splash").AddComponent<SplashScene>();
			Camera cam = new GameObject("Camera").AddComponent<Camera>();
			SpriteRenderer[] cis = { new GameObject("CI").AddComponent<SpriteRenderer>(), new GameObject("CI_Seltaria").AddComponent<SpriteRenderer>() };
			typeof(SplashScene).GetField("cam", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(splash, cam);
			typeof(SplashScene).GetField("CIs", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(splash, cis);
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
			Spawn<GlobalEffectManager>(root);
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
					int dot = words[1].LastIndexOf('.');
					Call(dot < 0 ? top : Find(top, words[1].Substring(0, dot), c => c.GetType().Name), words[1].Substring(dot + 1), words.Skip(2).ToArray());
					break;
				case "click":
					Clickable(top, string.Join(" ", words.Skip(1))).OnPointerClick(new PointerEventData(null));
					break;
				case "type":
					FindInput(top, words[1]).text = string.Join(" ", words.Skip(2));
					break;
				default:
					return "commands: panels, call [Type[N].]Method [args...], click Name[N], type field text..., wait seconds, quit";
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

		// the N-th active component whose key is `Name` in "Name[N]" (N from 0, default 0): under the top panel, else in the whole scene
		static Component Find(Component top, string spec, Func<Component, string> key)
		{
			string[] parts = spec.TrimEnd(']').Split('[');
			int index = parts.Length > 1 ? int.Parse(parts[1]) : 0;
			Component[] found = top == null ? new Component[0] : top.GetComponentsInChildren<Component>().Where(c => key(c) == parts[0]).ToArray();
			if (found.Length == 0)
				found = UnityEngine.Object.FindObjectsOfType<Component>().Where(c => key(c) == parts[0]).ToArray();
			if (index >= found.Length)
				throw new ArgumentException("no active " + spec);
			return found[index];
		}

		// the active Button or Toggle of that object name, else the first one inside the object of that name (e.g. a check box's button)
		static IPointerClickHandler Clickable(Component top, string spec)
		{
			Func<Component, string> name = c => c.gameObject.name.Replace("(Clone)", "");
			try
			{
				return (IPointerClickHandler)Find(top, spec, c => c is IPointerClickHandler ? name(c) : null);
			}
			catch (ArgumentException)
			{
				return Find(top, spec, c => c is Transform ? name(c) : null).GetComponentsInChildren<Component>().OfType<IPointerClickHandler>().First();
			}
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
				ListItemContext[] rows = top.GetComponentsInChildren<ListItemContext>();
				HashSet<Text> inRows = new HashSet<Text>(rows.SelectMany(r => r.GetComponentsInChildren<Text>()));
				lines.AddRange(Texts(top.GetComponentsInChildren<Text>().Where(t => !inRows.Contains(t))).Select(t => "  " + t));
				foreach (ListItemContext row in rows)
					lines.Add("  " + row.GetType().Name + "[" + rows.Where(r => r.GetType() == row.GetType()).ToList().IndexOf(row) + "]: " + string.Join("; ", Texts(row.GetComponentsInChildren<Text>())));
			}
			if (UI.instance != null && UI.instance.statusBar.gameObject.activeInHierarchy)
				lines.Add("  status bar: " + string.Join("; ", Texts(UI.instance.statusBar.GetComponentsInChildren<Text>())));
			foreach (TutorialManager tutorial in UnityEngine.Object.FindObjectsOfType<TutorialManager>())
				lines.AddRange(Texts(tutorial.GetComponentsInChildren<Text>()).Select(t => "  tutorial " + t));
			if (OverlayIconManager.Instance != null)
			{
				GameObject notice = (GameObject)typeof(OverlayIconManager).GetField("_simpleNoticeObj", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(OverlayIconManager.Instance);
				lines.AddRange(notice.GetComponentsInChildren<Text>(true).Where(t => !string.IsNullOrEmpty(t.text)).Select(t => "  last notice: " + t.text));
			}
			return string.Join(Environment.NewLine, lines);
		}

		// "object name: text" of each text that shows something
		static IEnumerable<string> Texts(IEnumerable<Text> texts)
		{
			return texts.Where(t => !string.IsNullOrEmpty(t.text)).Select(t => t.gameObject.name + ": " + t.text);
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
