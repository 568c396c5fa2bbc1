// Stand-in for the Unity engine: UnityEngine.MonoBehaviour (script messages found by reflection, coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Started;
		internal bool m_EnableCalled;
		internal ScriptMessages m_Messages;

		public MonoBehaviour()
		{
			m_Messages = ScriptMessages.For(GetType());
		}

		/// <summary>
		/// Starts false in this stub, while Unity's default is true.
		/// </summary>
		public bool useGUILayout { get; set; }

		// Coroutines

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutine.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = ScriptMessages.Find(GetType(), methodName, value == null ? 0 : 1);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine = m.Invoke(this, value == null ? null : new object[] { value }) as IEnumerator;
			if (routine == null)
				return null;
			if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutine.Start(this, routine, methodName);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.m_Owner == this)
				routine.Stop();
		}

		public void StopCoroutine(IEnumerator routine)
		{
			if (routine == null)
				return;
			foreach (Coroutine c in EngineLoop.s_Coroutines.ToArray())
			{
				if (c.m_Owner == this && c.m_Root == routine)
					c.Stop();
			}
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in EngineLoop.s_Coroutines.ToArray())
			{
				if (c.m_Owner == this && c.m_MethodName == methodName)
					c.Stop();
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in EngineLoop.s_Coroutines.ToArray())
			{
				if (c.m_Owner == this)
					c.Stop();
			}
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}

		// Messages

		internal void Send(MethodInfo method, params object[] args)
		{
			if (method == null)
				return;
			try
			{
				object result = method.Invoke(this, method.GetParameters().Length == 0 ? null : args);
				IEnumerator routine = result as IEnumerator;
				if (routine != null && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy)
					Coroutine.Start(this, routine, method.Name);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		internal override void HierarchyActivated()
		{
			if (!m_Awoken)
			{
				m_Awoken = true;
				EngineLoop.Register(this);
				Send(m_Messages.Awake);
			}
			if (m_Enabled && !m_EnableCalled && !m_Destroyed && m_GameObject.activeInHierarchy)
			{
				m_EnableCalled = true;
				Send(m_Messages.OnEnable);
			}
		}

		internal override void HierarchyDeactivated()
		{
			StopAllCoroutines();
			if (m_EnableCalled)
			{
				m_EnableCalled = false;
				Send(m_Messages.OnDisable);
			}
		}

		internal override void EnabledChanged()
		{
			if (m_GameObject == null || !m_Awoken || !m_GameObject.activeInHierarchy)
				return;
			if (m_Enabled && !m_EnableCalled)
			{
				m_EnableCalled = true;
				Send(m_Messages.OnEnable);
			}
			else if (!m_Enabled && m_EnableCalled)
			{
				m_EnableCalled = false;
				Send(m_Messages.OnDisable);
			}
		}

		internal override void OnComponentDestroy()
		{
			StopAllCoroutines();
			if (m_EnableCalled)
			{
				m_EnableCalled = false;
				Send(m_Messages.OnDisable);
			}
			if (m_Awoken)
				Send(m_Messages.OnDestroy);
		}

		// Ready for Start / Update this frame.
		internal bool IsRunning
		{
			get { return !m_Destroyed && m_Enabled && m_Awoken && m_GameObject != null && m_GameObject.activeInHierarchy; }
		}
	}

	// The script messages a MonoBehaviour type answers, found the way Unity finds them (any access, inherited).
	internal sealed class ScriptMessages
	{
		static readonly Dictionary<Type, ScriptMessages> s_Cache = new Dictionary<Type, ScriptMessages>();

		public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy;
		public MethodInfo OnApplicationFocus, OnApplicationPause, OnApplicationQuit;

		public static ScriptMessages For(Type type)
		{
			lock (s_Cache)
			{
				ScriptMessages m;
				if (s_Cache.TryGetValue(type, out m))
					return m;
				m = new ScriptMessages();
				m.Awake = Find(type, "Awake", 0);
				m.OnEnable = Find(type, "OnEnable", 0);
				m.Start = Find(type, "Start", 0);
				m.Update = Find(type, "Update", 0);
				m.LateUpdate = Find(type, "LateUpdate", 0);
				m.OnGUI = Find(type, "OnGUI", 0);
				m.OnDisable = Find(type, "OnDisable", 0);
				m.OnDestroy = Find(type, "OnDestroy", 0);
				m.OnApplicationFocus = Find(type, "OnApplicationFocus", 1);
				m.OnApplicationPause = Find(type, "OnApplicationPause", 1);
				m.OnApplicationQuit = Find(type, "OnApplicationQuit", 0);
				s_Cache[type] = m;
				return m;
			}
		}

		public static MethodInfo Find(Type type, string name, int argCount)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(flags))
				{
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argCount)
						return m;
				}
			}
			return null;
		}
	}
}
