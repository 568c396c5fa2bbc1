// Stand-in for the Unity engine: UnityEngine.SceneManagement (the active scene's name, Splash first; a load clears the old scene's objects and tells sceneLoaded).
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		internal string m_Name;

		public string name
		{
			get { return m_Name; }
		}

		public bool IsValid()
		{
			return m_Name != null;
		}
	}

	public static class SceneManager
	{
		const string FirstScene = "Splash";
		static string s_Active = FirstScene;
		static string s_PendingName;
		static AsyncOperation s_Pending;

		// The host builds a scene's objects here (as the scene file would).
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene()
		{
			Scene s;
			s.m_Name = s_Active;
			return s;
		}

		public static void LoadScene(string sceneName)
		{
			LoadSceneAsync(sceneName);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			s_PendingName = sceneName;
			s_Pending = new AsyncOperation();
			s_Pending.m_Progress = 0.9f;
			return s_Pending;
		}

		// Called at the start of a frame: a pending load whose activation is allowed happens now.
		internal static void ProcessPendingLoad()
		{
			if (s_Pending == null || !s_Pending.allowSceneActivation)
				return;
			AsyncOperation op = s_Pending;
			string name = s_PendingName;
			s_Pending = null;
			s_PendingName = null;
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (go.transform.parent == null && !go.m_DontDestroyOnLoad && !go.m_IsAsset)
					go.DestroyNow();
			}
			s_Active = name;
			Scene s;
			s.m_Name = name;
			UnityAction<Scene, LoadSceneMode> handler = sceneLoaded;
			if (handler != null)
			{
				try
				{
					handler(s, LoadSceneMode.Single);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			op.Finish();
		}

		internal static void ResetScenes()
		{
			s_Active = FirstScene;
			s_Pending = null;
			s_PendingName = null;
			sceneLoaded = null;
		}
	}
}
