// Stand-in for the Unity engine: AnimationClip (+AnimationEvent); length and events are stored, nothing plays.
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
