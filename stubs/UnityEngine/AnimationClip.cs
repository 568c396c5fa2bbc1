// Stand-in for the Unity engine: AnimationClip (+AnimationEvent); length, root motion speed and events are stored (Animator plays them).
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationEvent
	{
		public string functionName { get; set; }
		public string stringParameter { get; set; }
		public float floatParameter { get; set; }
		public int intParameter { get; set; }
		public Object objectReferenceParameter { get; set; }
		public float time { get; set; }
	}

	public class AnimationClip : Object
	{
		AnimationEvent[] m_Events = new AnimationEvent[0];

		public float length { get; set; }
		public float frameRate { get; set; } = 60f;
		public bool legacy { get; set; }
		public bool isLooping { get; set; }
		// the root motion's speed, in the object's own space (set as the model is imported)
		public Vector3 averageSpeed { get; set; }

		public AnimationEvent[] events
		{
			get { return (AnimationEvent[])m_Events.Clone(); }
			set { m_Events = value != null ? (AnimationEvent[])value.Clone() : new AnimationEvent[0]; }
		}

		public void AddEvent(AnimationEvent evt)
		{
			List<AnimationEvent> list = new List<AnimationEvent>(m_Events);
			list.Add(evt);
			m_Events = list.ToArray();
		}
	}
}
