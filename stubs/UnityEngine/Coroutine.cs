// Stand-in for the Unity engine: UnityEngine.Coroutine (a running routine of a MonoBehaviour, stepped by the frame loop).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Root;
		internal readonly string m_MethodName;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		object m_Wait;
		int m_WaitFrame;
		bool m_WaitAtEndOfFrame;
		float m_WaitUntil;
		internal bool m_Done;

		Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
		{
			m_Owner = owner;
			m_Root = root;
			m_MethodName = methodName;
			m_Stack.Push(root);
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine(owner, routine, methodName);
			EngineLoop.s_Coroutines.Add(c);
			c.Step();
			return c;
		}

		internal void Stop()
		{
			m_Done = true;
		}

		// Ran to its end: routines waiting for it go on in the same frame, as in Unity.
		void Finish()
		{
			m_Done = true;
			foreach (Coroutine c in EngineLoop.s_Coroutines.ToArray())
			{
				if (!c.m_Done && c.m_Wait == this)
				{
					c.m_Wait = null;
					if (c.m_Owner == null || !c.m_Owner.gameObject.activeInHierarchy)
						c.m_Done = true;
					else
						c.Step();
				}
			}
		}

		// Called by the frame loop: in the coroutine phase, or at the end of the frame.
		internal void Tick(bool endOfFrame)
		{
			if (m_Done)
				return;
			if (m_Owner == null || !m_Owner.gameObject.activeInHierarchy)
			{
				m_Done = true;
				return;
			}
			if (Ready(endOfFrame))
				Step();
		}

		bool Ready(bool endOfFrame)
		{
			if (m_Wait is WaitForEndOfFrame)
				return endOfFrame && !(m_WaitAtEndOfFrame && m_WaitFrame == Time.frameCount);
			if (endOfFrame || Time.frameCount <= m_WaitFrame)
				return false;
			if (m_Wait is WaitForSeconds)
				return Time.time >= m_WaitUntil;
			Coroutine other = m_Wait as Coroutine;
			if (other != null)
				return other.m_Done;
			AsyncOperation op = m_Wait as AsyncOperation;
			if (op != null)
				return op.isDone;
			// Every other yielded value resumes in the next frame's coroutine phase. For a
			// WaitForFixedUpdate this differs from Unity, which resumes it after the next physics
			// step.
			return true;
		}

		void Step()
		{
			while (!m_Done)
			{
				if (m_Stack.Count == 0)
				{
					Finish();
					return;
				}
				IEnumerator top = m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					m_Done = true;
					return;
				}
				if (m_Done)
					return;
				if (!moved)
				{
					m_Stack.Pop();
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null)
				{
					m_Stack.Push(nested);
					continue;
				}
				Coroutine other = y as Coroutine;
				if (other != null && other.m_Done)
					continue;
				m_Wait = y;
				m_WaitFrame = Time.frameCount;
				m_WaitAtEndOfFrame = EngineLoop.s_InEndOfFrame;
				WaitForSeconds w = y as WaitForSeconds;
				if (w != null)
					m_WaitUntil = Time.time + w.m_Seconds;
				return;
			}
		}
	}
}
