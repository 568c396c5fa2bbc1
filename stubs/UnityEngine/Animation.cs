// Stand-in for the Unity engine: Animation (legacy) and AnimationState; states are kept by name, clips finish at once.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// States are made on first lookup by name and never advance; Play and CrossFade only set the
	/// state's time to 0, and IsPlaying always gives false.
	/// </summary>
	public class AnimationState
	{
		public string name { get; set; }
		public AnimationClip clip { get; set; }
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public float normalizedTime { get; set; }
		public float weight { get; set; }
		public bool enabled { get; set; }
		public float length { get { return clip != null ? clip.length : 0f; } }
	}

	public class Animation : Behaviour, IEnumerable
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;

		// Nothing advances, so an animation is never seen playing.
		public bool isPlaying { get { return false; } }

		/// <summary>
		/// An unknown name gets a new empty state here, unlike Unity, which gives null.
		/// </summary>
		public AnimationState this[string name]
		{
			get
			{
				AnimationState state;
				if (!states.TryGetValue(name, out state))
				{
					state = new AnimationState();
					state.name = name;
					states[name] = state;
				}
				return state;
			}
		}

		public bool Play()
		{
			return true;
		}

		public bool Play(string animation)
		{
			this[animation].time = 0f;
			return true;
		}

		public void CrossFade(string animation)
		{
			Play(animation);
		}

		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		public void Stop()
		{
		}

		public void Stop(string name)
		{
		}

		public bool IsPlaying(string name)
		{
			return false;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			this[newName].clip = clip;
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState state;
			return states.TryGetValue(name, out state) ? state.clip : null;
		}

		public IEnumerator GetEnumerator()
		{
			return new List<AnimationState>(states.Values).GetEnumerator();
		}
	}
}
