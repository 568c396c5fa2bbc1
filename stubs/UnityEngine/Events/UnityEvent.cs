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

		public void RemoveAllListeners()
		{
			m_Listeners.Clear();
		}

		public int GetPersistentEventCount()
		{
			return 0;
		}

		protected void AddDelegate(Delegate d)
		{
			if (d != null)
				m_Listeners.Add(d);
		}

		protected void RemoveDelegate(Delegate d)
		{
			int i = m_Listeners.LastIndexOf(d);
			if (i >= 0)
				m_Listeners.RemoveAt(i);
		}

		// A copy, so listeners may add or remove listeners while the event runs.
		protected Delegate[] Snapshot()
		{
			return m_Listeners.ToArray();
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
