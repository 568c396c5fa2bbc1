// Stand-in for the Unity engine: AnimatorOverrideController; clip overrides are stored by original clip name.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

		public AnimatorOverrideController()
		{
		}

		public AnimatorOverrideController(RuntimeAnimatorController controller)
		{
			runtimeAnimatorController = controller;
		}

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public AnimationClip this[string name]
		{
			get
			{
				AnimationClip clip;
				return overrides.TryGetValue(name, out clip) ? clip : null;
			}
			set { overrides[name] = value; }
		}

		public AnimationClip this[AnimationClip clip]
		{
			get { return clip == null ? null : this[clip.name]; }
			set
			{
				if (clip != null)
				{
					this[clip.name] = value;
				}
			}
		}

		public int overridesCount { get { return overrides.Count; } }

		/// <summary>
		/// Unlike Unity, which lists the controller's clips with overrides applied, this stub
		/// returns only the stored override clips.
		/// </summary>
		public override AnimationClip[] animationClips
		{
			get { return new List<AnimationClip>(overrides.Values).ToArray(); }
		}
	}
}
