// Stand-in for the Unity engine: the player loop, driven by the host (frames, posted work, pending destroys, reset).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineLoop
	{
		// The folder Resources.Load reads.
		public static string resourcesPath = "Resources";

		// Set by Application.Quit.
		public static bool quitRequested;

		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static bool s_InEndOfFrame;
		static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<Animator> s_Animators = new List<Animator>();
		static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
		static readonly Queue<Action> s_Posted = new Queue<Action>();
		static bool s_QuitSent;

		// Queues work for the main thread; Frame runs it at its start. Safe from any thread.
		public static void Post(Action action)
		{
			lock (s_Posted)
				s_Posted.Enqueue(action);
		}

		// Runs one frame.
		public static void Frame(float deltaTime)
		{
			// No FixedUpdate step runs here, unlike Unity's player loop, which calls FixedUpdate
			// and physics before Update.
			Time.Advance(deltaTime);
			while (true)
			{
				Action a;
				lock (s_Posted)
				{
					if (s_Posted.Count == 0)
						break;
					a = s_Posted.Dequeue();
				}
				try
				{
					a();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			SceneManagement.SceneManager.ProcessPendingLoad();
			RunDestroys();

			MonoBehaviour[] behaviours = s_Behaviours.ToArray();
			foreach (MonoBehaviour b in behaviours)
			{
				if (!b.m_Started && b.IsRunning)
				{
					b.m_Started = true;
					b.Send(b.m_Messages.Start);
				}
			}
			foreach (MonoBehaviour b in behaviours)
			{
				if (b.m_Started && b.m_Messages.Update != null && b.IsRunning)
					b.Send(b.m_Messages.Update);
			}
			foreach (Coroutine c in s_Coroutines.ToArray())
				c.Tick(false);
			foreach (Animator a in s_Animators.ToArray())
			{
				if (!a.m_Destroyed && a.isActiveAndEnabled)
					a.Update(Time.deltaTime);
			}
			foreach (MonoBehaviour b in behaviours)
			{
				if (b.m_Started && b.m_Messages.LateUpdate != null && b.IsRunning)
					b.Send(b.m_Messages.LateUpdate);
			}
			// OnGUI is sent once per frame here; Unity sends it at least twice per frame, for the
			// layout and repaint events, and once more for each input event.
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
			{
				if (b.m_Started && b.m_Messages.OnGUI != null && b.IsRunning)
					b.Send(b.m_Messages.OnGUI);
			}
			s_InEndOfFrame = true;
			try
			{
				foreach (Coroutine c in s_Coroutines.ToArray())
					c.Tick(true);
			}
			finally
			{
				s_InEndOfFrame = false;
			}
			if (quitRequested && !s_QuitSent)
			{
				s_QuitSent = true;
				SendToAll("OnApplicationQuit");
			}
			RunDestroys();
			s_Coroutines.RemoveAll(c => c.m_Done);
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
			s_Animators.RemoveAll(a => a.m_Destroyed);
			s_GameObjects.RemoveAll(g => g.m_Destroyed);
		}

		// Sends OnApplicationPause(paused) to every running script, as a phone going to the background does.
		public static void ApplicationPause(bool paused)
		{
			SendToAll("OnApplicationPause", paused);
		}

		public static void ApplicationFocus(bool focused)
		{
			SendToAll("OnApplicationFocus", focused);
		}

		static void SendToAll(string message, params object[] args)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
			{
				if (!b.IsRunning)
					continue;
				if (message == "OnApplicationPause")
					b.Send(b.m_Messages.OnApplicationPause, args);
				else if (message == "OnApplicationFocus")
					b.Send(b.m_Messages.OnApplicationFocus, args);
				else
					b.Send(b.m_Messages.OnApplicationQuit);
			}
		}

		// Destroys every object and clears all engine state.
		public static void Reset()
		{
			foreach (GameObject go in s_GameObjects.ToArray())
			{
				if (!go.m_Destroyed && go.transform.parent == null)
					go.DestroyNow();
			}
			lock (s_Posted)
				s_Posted.Clear();
			s_GameObjects.Clear();
			s_Behaviours.Clear();
			s_Animators.Clear();
			s_Coroutines.Clear();
			s_Destroys.Clear();
			s_InEndOfFrame = false;
			quitRequested = false;
			s_QuitSent = false;
			Time.ResetTime();
			Resources.ClearCache();
			PlayerPrefs.Unload();
			SceneManagement.SceneManager.ResetScenes();
		}

		internal static void Register(GameObject go)
		{
			s_GameObjects.Add(go);
		}

		internal static void Unregister(GameObject go)
		{
		}

		internal static void Register(MonoBehaviour b)
		{
			s_Behaviours.Add(b);
		}

		internal static void Register(Animator a)
		{
			s_Animators.Add(a);
		}

		internal static IEnumerable<GameObject> AllGameObjects()
		{
			foreach (GameObject go in s_GameObjects.ToArray())
			{
				if (!go.m_Destroyed)
					yield return go;
			}
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void RunDestroys()
		{
			if (s_Destroys.Count == 0)
				return;
			List<KeyValuePair<Object, float>> due = s_Destroys.FindAll(d => d.Value <= Time.time);
			s_Destroys.RemoveAll(d => d.Value <= Time.time);
			foreach (KeyValuePair<Object, float> d in due)
			{
				try
				{
					if (!d.Key.m_Destroyed)
						d.Key.DestroyNow();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}
