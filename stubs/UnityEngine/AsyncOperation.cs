// Stand-in for the Unity engine: AsyncOperation and ResourceRequest (loads here finish at once, scenes when activation is allowed).
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_Done;
		internal float m_Progress;

		public bool isDone
		{
			get { return m_Done; }
		}

		public float progress
		{
			get { return m_Done ? 1f : m_Progress; }
		}

		public bool allowSceneActivation { get; set; } = true;

		public int priority { get; set; }

		/// <summary>
		/// Handlers added after Finish never run, unlike Unity.
		/// </summary>
		public event Action<AsyncOperation> completed;

		internal void Finish()
		{
			m_Done = true;
			Action<AsyncOperation> c = completed;
			if (c != null)
				c(this);
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset
		{
			get { return m_Asset; }
		}
	}
}
