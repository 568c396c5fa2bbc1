// Stand-in for the Unity engine: UnityEngine.Events (UnityAction delegates and UnityEvent listener lists).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	[Serializable]
	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> m_Listeners = new List<Delegate>();
		// the listeners the prefab gives (a handler of a script), kept by RemoveAllListeners
		readonly List<Delegate> m_Persistent = new List<Delegate>();

		public void RemoveAllListeners()
		{
			m_Listeners.Clear();
		}

		public int GetPersistentEventCount()
		{
			return m_Persistent.Count;
		}

		// the listener types by their number of arguments
		static readonly Type[] s_Actions = { typeof(UnityAction), typeof(UnityAction<>), typeof(UnityAction<,>), typeof(UnityAction<,,>) };

		// a prefab's listener: the handler of that name on the target script, taking the event's values
		internal void AddPersistentListener(object target, string handler)
		{
			Type call = GetType();
			while (call.BaseType != typeof(UnityEventBase))
				call = call.BaseType;
			Type[] args = call.GetGenericArguments();
			m_Persistent.Add(Delegate.CreateDelegate(args.Length == 0 ? s_Actions[0] : s_Actions[args.Length].MakeGenericType(args), target, handler));
		}

		// a new event for a copy of the prefab: the prefab's listeners, each on the copy of its script
		internal UnityEventBase CopyPersistent(Dictionary<Object, Object> map)
		{
			UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			foreach (Delegate d in m_Persistent)
			{
				Object target;
				copy.m_Persistent.Add(map.TryGetValue((Object)d.Target, out target) ? Delegate.CreateDelegate(d.GetType(), target, d.Method) : d);
			}
			return copy;
		}

		protected void AddDelegate(Delegate d)
		{
			if (d != null)
				m_Listeners.Add(d);
		}

		protected void RemoveDelegate(Delegate d)
		{
			// Removes only the last matching listener; Unity removes every listener with that
			// target and method.
			int i = m_Listeners.LastIndexOf(d);
			if (i >= 0)
				m_Listeners.RemoveAt(i);
		}

		// A copy (the prefab's listeners first), so listeners may add or remove listeners while the event runs.
		protected Delegate[] Snapshot()
		{
			List<Delegate> all = new List<Delegate>(m_Persistent);
			all.AddRange(m_Listeners);
			return all.ToArray();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			AddDelegate(call);
		}

		public void RemoveListener(UnityAction call)
		{
			RemoveDelegate(call);
		}

		public void Invoke()
		{
			foreach (Delegate d in Snapshot())
				((UnityAction)d)();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call)
		{
			AddDelegate(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			RemoveDelegate(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in Snapshot())
				((UnityAction<T0>)d)(arg0);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call)
		{
			AddDelegate(call);
		}

		public void RemoveListener(UnityAction<T0, T1> call)
		{
			RemoveDelegate(call);
		}

		public void Invoke(T0 arg0, T1 arg1)
		{
			foreach (Delegate d in Snapshot())
				((UnityAction<T0, T1>)d)(arg0, arg1);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call)
		{
			AddDelegate(call);
		}

		public void RemoveListener(UnityAction<T0, T1, T2> call)
		{
			RemoveDelegate(call);
		}

		public void Invoke(T0 arg0, T1 arg1, T2 arg2)
		{
			foreach (Delegate d in Snapshot())
				((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
		}
	}
}
